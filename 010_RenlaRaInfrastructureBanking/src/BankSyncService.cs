/*
 * Implements IBankSyncService by keeping bank connections, sync settings, the last sync time,
 * pending duplicates and a global sync state in instance fields, so everything lasts only as long
 * as the instance. Token validation goes to a setup-token adapter from the optional connection
 * factory when one is supplied. Every other operation works on the in-memory list, using
 * Task.Delay pauses and fixed or random values. A caller validates a token, creates a connection
 * from account mappings, then syncs that connection alone or together with all the others,
 * receiving per-account progress reports. GetGlobalSyncStatus folds the per-connection statuses
 * and token expiry dates into one summary.
 */
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Banking;

/// <summary>
/// Stub implementation of IBankSyncService for design-time and testing.
/// Simulates bank sync operations with realistic delays and responses.
/// When IBankConnectionFactory is provided, uses real adapters.
/// </summary>
public class BankSyncService : IBankSyncService
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, and ValidateTokenAsync then goes
    /// straight to its format checks.
    /// </summary>
    private readonly IBankConnectionFactory? _bankConnectionFactory;

    public BankSyncService(IBankConnectionFactory bankConnectionFactory)
    {
        _bankConnectionFactory = bankConnectionFactory;
    }

    /// <summary>
    /// Leaves the factory null, so token validation never reaches an adapter and cannot succeed.
    /// </summary>
    public BankSyncService()
    {
        _bankConnectionFactory = null; // Stub mode
    }
    /// <summary>
    /// This list is the only store of connections. GetConnectionsAsync wraps it with AsReadOnly, so
    /// connections added or removed later also show up in a view that was handed out earlier.
    /// </summary>
    private readonly List<BankConnectionInfo> _connections = [];
    private DateTime? _lastSyncTime;
    /// <summary>
    /// GetSyncSettings returns this exact instance, and UpdateSyncSettingsAsync replaces it whole
    /// without checking the new value.
    /// </summary>
    private SyncSettings _syncSettings = new();
    /// <summary>
    /// Only GenerateMockDuplicates adds entries here, and only ResolveDuplicatesAsync removes them.
    /// </summary>
    private readonly List<PotentialDuplicate> _pendingDuplicates = [];
    /// <summary>
    /// The sync methods move this between Syncing and Idle, and GetGlobalSyncStatus reads it before
    /// looking at any per-connection status.
    /// </summary>
    private GlobalSyncState _globalState = GlobalSyncState.Idle;

    public async Task<IReadOnlyList<BankConnectionInfo>> GetConnectionsAsync()
    {
        await Task.Delay(50); // Simulate async operation
        return _connections.AsReadOnly();
    }

    public async Task<TokenValidationResult> ValidateTokenAsync(string setupToken)
    {
        // Use real adapter if available
        if (_bankConnectionFactory != null)
        {
            // If the factory returns no adapter, execution drops to the stub checks below, exactly
            // as when there is no factory.
            var adapter = _bankConnectionFactory.GetSetupTokenAdapter(BankProvider.SimpleFIN);
            if (adapter != null)
            {
                // On success the adapter's access URL becomes AccessToken. A missing institution
                // name becomes "SimpleFin", a missing masked number becomes an empty string, and
                // BalanceDate is set to today's local date. A null account list yields an empty
                // list.
                var result = await adapter.ExchangeSetupTokenAsync(setupToken);
                
                if (result.Success)
                {
                    return new TokenValidationResult
                    {
                        Success = true,
                        AccessToken = result.AccessUrl,
                        Accounts = result.DiscoveredAccounts?.Select(a => new DiscoveredBankAccount
                        {
                            ExternalId = a.ExternalId,
                            Name = a.Name,
                            InstitutionName = a.InstitutionName ?? "SimpleFin",
                            AccountType = a.AccountType,
                            MaskedNumber = a.MaskedNumber ?? "",
                            Balance = a.Balance,
                            BalanceDate = DateTime.Today,
                            Currency = a.Currency
                        }).ToList() ?? []
                    };
                }
                else
                {
                    // Adapter errors are merged here: InvalidUrl and InvalidToken are both reported
                    // as InvalidToken, and AuthFailed as ExpiredToken. Any other or newer error
                    // kind becomes Unknown, so the result is still a failure with an error
                    // type set.
                    var errorType = result.ErrorType switch
                    {
                        SetupTokenErrorType.InvalidUrl => TokenErrorType.InvalidToken,
                        SetupTokenErrorType.InvalidToken => TokenErrorType.InvalidToken,
                        SetupTokenErrorType.ExpiredToken => TokenErrorType.ExpiredToken,
                        SetupTokenErrorType.AuthFailed => TokenErrorType.ExpiredToken,
                        SetupTokenErrorType.NetworkError => TokenErrorType.NetworkError,
                        _ => TokenErrorType.Unknown
                    };
                    
                    return new TokenValidationResult
                    {
                        Success = false,
                        ErrorMessage = result.ErrorMessage,
                        ErrorType = errorType
                    };
                }
            }
        }

        // Fallback to stub behavior
        if (string.IsNullOrWhiteSpace(setupToken))
        {
            // Blank, empty or null tokens are rejected before any format check.
            return new TokenValidationResult
            {
                Success = false,
                ErrorMessage = "Token is required",
                ErrorType = TokenErrorType.InvalidToken
            };
        }

        // Check for valid SimpleFin token format
        if (!setupToken.StartsWith("https://") || !setupToken.Contains("simplefin"))
        {
            return new TokenValidationResult
            {
                Success = false,
                ErrorMessage = "Invalid token format. Token should be a SimpleFin URL starting with https://",
                ErrorType = TokenErrorType.InvalidToken
            };
        }

        // A token that passes both format checks still fails, with Unknown, so without an adapter
        // this method never reports success.
        return new TokenValidationResult
        {
            Success = false,
            ErrorMessage = "SimpleFin adapter not available",
            ErrorType = TokenErrorType.Unknown
        };
    }

    public async Task<BankConnectionInfo> CreateConnectionAsync(
        string accessToken,
        IEnumerable<AccountMappingInfo> accountMappings)
    {
        await Task.Delay(500);

        // The mappings are materialized once, so a lazy sequence is enumerated a single time.
        var mappingsList = accountMappings.ToList();

        // The institution name, domain and 30-day token expiry are fixed, and LastSuccessfulSync
        // stays null until the first sync. Each mapping's name, masked number, type and balance
        // come from the lookup helpers below, keyed by external id. NewAccountName, when set, wins
        // over the looked-up name. CreateNewAccount replaces the mapping's internal account id
        // with a fresh Guid.
        var connection = new BankConnectionInfo
        {
            Id = Guid.NewGuid(),
            InstitutionName = "Chase Bank & American Express",
            InstitutionDomain = "chase.com",
            Status = BankConnectionStatusInfo.Active,
            LastSuccessfulSync = null, // Don't sync yet
            CreatedAt = DateTime.UtcNow,
            TokenExpirationDate = DateTime.UtcNow.AddDays(30),
            LinkedAccounts = mappingsList.Select(m => new LinkedBankAccountInfo
            {
                Id = Guid.NewGuid(),
                ExternalId = m.ExternalAccountId,
                Name = m.NewAccountName ?? GetAccountNameFromExternalId(m.ExternalAccountId),
                MaskedNumber = GetMaskedNumberFromExternalId(m.ExternalAccountId),
                AccountType = GetAccountTypeFromExternalId(m.ExternalAccountId),
                InternalAccountId = m.CreateNewAccount ? Guid.NewGuid() : m.InternalAccountId,
                InternalAccountName = m.NewAccountName,
                IsEnabled = m.EnableSync,
                CurrentBalance = GetBalanceFromExternalId(m.ExternalAccountId)
            }).ToList()
        };

        // Connections are appended without checking for an existing connection with the same
        // accounts, so calling this twice gives two entries.
        _connections.Add(connection);

        // Don't sync automatically - user will click "Sync All Banks"
        return connection;
    }

    public async Task<SyncResultInfo> SyncConnectionAsync(
        Guid connectionId,
        IProgress<SyncProgressInfo>? progress = null)
    {
        // An unknown id returns a failed result without changing the connection list or the global
        // state.
        var connection = _connections.FirstOrDefault(c => c.Id == connectionId);
        if (connection == null)
        {
            return new SyncResultInfo
            {
                ConnectionId = connectionId,
                Success = false,
                ErrorMessage = "Connection not found",
                SyncTimestamp = DateTime.UtcNow
            };
        }

        // Both the connection and the service are marked Syncing so that GetGlobalSyncStatus
        // reports Syncing while the loop awaits.
        connection.Status = BankConnectionStatusInfo.Syncing;
        _globalState = GlobalSyncState.Syncing;

        // Disabled accounts are skipped and not counted in TotalAccounts. With no enabled accounts
        // the loop never runs, and the connection is still marked synced with zero new
        // transactions.
        var enabledAccounts = connection.LinkedAccounts.Where(a => a.IsEnabled).ToList();
        var totalAccounts = enabledAccounts.Count;
        var accountResults = new List<AccountSyncResult>();

        var random = new Random();

        for (int i = 0; i < enabledAccounts.Count; i++)
        {
            // Each account produces three reports: Downloading and Processing with
            // CompletedAccounts = i, then Complete with i + 1. For the second of three accounts
            // that gives 1, 1 and 2 out of 3.
            var account = enabledAccounts[i];

            // Report transferring for this account
            progress?.Report(new SyncProgressInfo
            {
                ConnectionId = connectionId,
                AccountName = account.Name,
                Status = SyncProgressStatus.Downloading,
                CompletedAccounts = i,
                TotalAccounts = totalAccounts,
                StatusMessage = $"Downloading transactions from {account.Name}..."
            });

            await Task.Delay(500); // Simulate transfer time

            // Report processing for this account
            var transactionCount = random.Next(0, 10);
            // The count comes from random.Next(0, 10), so it ranges from 0 to 9. It feeds both the
            // progress message and the account result.
            progress?.Report(new SyncProgressInfo
            {
                ConnectionId = connectionId,
                AccountName = account.Name,
                Status = SyncProgressStatus.Processing,
                CompletedAccounts = i,
                TotalAccounts = totalAccounts,
                DownloadedTransactions = transactionCount,
                StatusMessage = $"Processing {transactionCount} transactions..."
            });

            await Task.Delay(300); // Simulate processing time

            // CurrentBalance is copied from the linked account as stored at creation; the sync
            // does not change it.
            accountResults.Add(new AccountSyncResult
            {
                AccountName = account.Name,
                ExternalAccountId = account.ExternalId,
                InternalAccountId = account.InternalAccountId,
                TransactionCount = transactionCount,
                CurrentBalance = account.CurrentBalance,
                Success = true
            });

            // Report complete for this account
            progress?.Report(new SyncProgressInfo
            {
                ConnectionId = connectionId,
                AccountName = account.Name,
                Status = SyncProgressStatus.Complete,
                CompletedAccounts = i + 1,
                TotalAccounts = totalAccounts,
                DownloadedTransactions = transactionCount,
                StatusMessage = $"Downloaded {transactionCount} new transactions"
            });
        }

        connection.Status = BankConnectionStatusInfo.Active;
        connection.LastSuccessfulSync = DateTime.UtcNow;
        connection.LastAttemptedSync = DateTime.UtcNow;
        // NewTransactionsCount is overwritten with this sync's total rather than added to earlier
        // totals.
        connection.NewTransactionsCount = accountResults.Sum(a => a.TransactionCount);

        _lastSyncTime = DateTime.UtcNow;
        // This runs on every call, including each call made from SyncAllConnectionsAsync. The next
        // connection's call sets Syncing again when it starts.
        _globalState = GlobalSyncState.Idle;

        // DuplicateTransactions (0 to 2) and UpdatedTransactions (0 to 4) are random and
        // independent of _pendingDuplicates.
        var duplicateCount = random.Next(0, 3);

        return new SyncResultInfo
        {
            ConnectionId = connectionId,
            Success = true,
            NewTransactions = accountResults.Sum(a => a.TransactionCount),
            UpdatedTransactions = random.Next(0, 5),
            DuplicateTransactions = duplicateCount,
            SyncTimestamp = DateTime.UtcNow,
            AccountResults = accountResults
        };
    }

    /// <summary>
    /// Connections are synced one after another in list order, and one result per connection is
    /// returned even when a sync fails. With no connections the result is an empty list.
    /// </summary>
    public async Task<IReadOnlyList<SyncResultInfo>> SyncAllConnectionsAsync(
        IProgress<SyncProgressInfo>? progress = null)
    {
        _globalState = GlobalSyncState.Syncing;

        var results = new List<SyncResultInfo>();

        foreach (var connection in _connections)
        {
            var result = await SyncConnectionAsync(connection.Id, progress);
            results.Add(result);
        }

        _globalState = GlobalSyncState.Idle;
        return results;
    }

    public async Task RemoveConnectionAsync(Guid connectionId)
    {
        // An id that matches no connection is ignored without error.
        await Task.Delay(200);

        var connection = _connections.FirstOrDefault(c => c.Id == connectionId);
        if (connection != null)
        {
            _connections.Remove(connection);
        }
    }

    public DateTime? GetLastSyncTime()
    {
        return _lastSyncTime;
    }

    public SyncSettings GetSyncSettings()
    {
        return _syncSettings;
    }

    public async Task UpdateSyncSettingsAsync(SyncSettings settings)
    {
        await Task.Delay(100);
        _syncSettings = settings;
    }

    /// <summary>
    /// After the delay, the connection is looked up first, so an unknown id reports "Connection not
    /// found" even when the token is also invalid.
    /// </summary>
    public async Task<TokenRefreshResult> RefreshTokenAsync(Guid connectionId, string newSetupToken)
    {
        await Task.Delay(1000);

        var connection = _connections.FirstOrDefault(c => c.Id == connectionId);
        if (connection == null)
        {
            return new TokenRefreshResult
            {
                Success = false,
                ErrorMessage = "Connection not found"
            };
        }

        // Validate the new token
        if (string.IsNullOrWhiteSpace(newSetupToken) || !newSetupToken.Contains("simplefin"))
        {
            return new TokenRefreshResult
            {
                Success = false,
                ErrorMessage = "Invalid token format"
            };
        }

        // Update the connection
        connection.TokenExpirationDate = DateTime.UtcNow.AddDays(30);
        // A successful refresh gives the connection a new 30-day expiry, sets it back to Active
        // and clears its last error, whatever its status was before.
        connection.Status = BankConnectionStatusInfo.Active;
        connection.LastError = null;

        return new TokenRefreshResult
        {
            Success = true,
            NewExpirationDate = connection.TokenExpirationDate
        };
    }

    public async Task ResolveDuplicatesAsync(IEnumerable<DuplicateResolutionInfo> resolutions)
    {
        await Task.Delay(200);

        foreach (var resolution in resolutions)
        {
            // Only DuplicateId is read from each resolution. Ids with no pending match are
            // skipped, and repeated ids remove the entry only once.
            var duplicate = _pendingDuplicates.FirstOrDefault(d => d.Id == resolution.DuplicateId);
            if (duplicate != null)
            {
                _pendingDuplicates.Remove(duplicate);
            }
        }
    }

    public GlobalSyncStatus GetGlobalSyncStatus()
    {
        var hasError = _connections.Any(c => c.Status == BankConnectionStatusInfo.Error);
        var needsAttention = _connections.Any(c => c.Status == BankConnectionStatusInfo.AuthenticationRequired);
        // A token counts as expiring when its expiry is at most 7 days ahead or already past. For
        // example, an expiry 5 days from now counts, while one 8 days ahead does not.
        var hasExpiringToken = _connections.Any(c =>
            c.TokenExpirationDate.HasValue &&
            c.TokenExpirationDate.Value <= DateTime.UtcNow.AddDays(7));

        GlobalSyncState state;
        var pendingCount = 0;
        string? errorMessage = null;

        // The priority is Syncing, then Error, then HasIssues, then Idle. PendingIssuesCount
        // is set only in the Error and HasIssues branches, so it stays 0 while syncing even
        // if some connections have errors.
        if (_globalState == GlobalSyncState.Syncing)
        {
            state = GlobalSyncState.Syncing;
        }
        else if (hasError)
        {
            state = GlobalSyncState.Error;
            pendingCount = _connections.Count(c => c.Status == BankConnectionStatusInfo.Error);
            errorMessage = "One or more connections have errors";
        }
        else if (needsAttention || hasExpiringToken)
        {
            state = GlobalSyncState.HasIssues;
            // A connection that both needs authentication and has an expiring token is counted
            // once. For example, one such connection plus one that is only expiring gives a count
            // of 2.
            pendingCount = _connections.Count(c =>
                c.Status == BankConnectionStatusInfo.AuthenticationRequired ||
                (c.TokenExpirationDate.HasValue && c.TokenExpirationDate.Value <= DateTime.UtcNow.AddDays(7)));
        }
        else
        {
            state = GlobalSyncState.Idle;
        }

        // This counts connections whose own status is Syncing, whichever overall state was chosen
        // above.
        var syncingCount = _connections.Count(c => c.Status == BankConnectionStatusInfo.Syncing);

        return new GlobalSyncStatus
        {
            State = state,
            SyncingAccountCount = syncingCount,
            LastSyncTime = _lastSyncTime,
            PendingIssuesCount = pendingCount,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Helper method to generate mock potential duplicates for testing.
    /// </summary>
    public List<PotentialDuplicate> GenerateMockDuplicates(int count)
    {
        // A count of zero or less returns an empty list and adds nothing to the pending list.
        var duplicates = new List<PotentialDuplicate>();
        var random = new Random();

        var payees = new[] { "AMAZON.COM", "SHELL OIL", "STARBUCKS", "WALMART", "TARGET" };

        for (int i = 0; i < count; i++)
        {
            var payee = payees[random.Next(payees.Length)];
            // NextDouble gives a value in [0, 1), so the amount is a negative figure with two
            // decimals between 0 and -100.00; rounding can reach exactly -100.00.
            var amount = -Math.Round((decimal)(random.NextDouble() * 100), 2);
            var date = DateTime.Today.AddDays(-random.Next(1, 14));

            // The existing side copies the date and amount and alters the payee. For example,
            // "AMAZON.COM" becomes "AMAZON COM" and "SHELL OIL" becomes "SHELL Gas".
            duplicates.Add(new PotentialDuplicate
            {
                Id = Guid.NewGuid(),
                DownloadedDate = date,
                DownloadedPayee = payee,
                DownloadedAmount = amount,
                ExistingDate = date,
                ExistingPayee = payee.Replace(".", " ").Replace("OIL", "Gas"),
                ExistingAmount = amount,
                ExistingTransactionId = Guid.NewGuid(),
                ExistingSource = random.Next(2) == 0 ? "manual entry" : "imported",
                SuggestedResolution = DuplicateResolutionChoice.Skip
            });
        }

        // The generated items are also kept as pending so that ResolveDuplicatesAsync can remove
        // them by Id.
        _pendingDuplicates.AddRange(duplicates);
        return duplicates;
    }

    /// <summary>
    /// Lookup helpers recognize three fixed external ids and return defaults for any other id.
    /// CreateConnectionAsync uses them to fill each linked account.
    /// </summary>
    private static string GetAccountNameFromExternalId(string externalId)
    {
        return externalId switch
        {
            "chase_checking_4567" => "Chase Checking",
            "chase_savings_8901" => "Chase Savings",
            "amex_platinum_1234" => "Amex Platinum",
            _ => "Unknown Account"
        };
    }

    private static string GetMaskedNumberFromExternalId(string externalId)
    {
        return externalId switch
        {
            "chase_checking_4567" => "****4567",
            "chase_savings_8901" => "****8901",
            "amex_platinum_1234" => "****1234",
            _ => "****0000"
        };
    }

    private static string GetAccountTypeFromExternalId(string externalId)
    {
        return externalId switch
        {
            "chase_checking_4567" => "Checking",
            "chase_savings_8901" => "Savings",
            "amex_platinum_1234" => "Credit Card",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// A credit card balance is stored as a negative number, while deposit accounts are positive,
    /// and unknown ids get zero.
    /// </summary>
    private static decimal GetBalanceFromExternalId(string externalId)
    {
        return externalId switch
        {
            "chase_checking_4567" => 5234.56m,
            "chase_savings_8901" => 45000.00m,
            "amex_platinum_1234" => -1234.00m, // Negative = money owed
            _ => 0m
        };
    }
}
