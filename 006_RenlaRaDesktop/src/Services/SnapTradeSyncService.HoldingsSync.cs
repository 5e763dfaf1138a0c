/*
 * Copies brokerage holdings from SnapTrade into the local holdings and securities store, sending
 * every local read and write through the mediator. SyncAsync guards against overlapping runs,
 * configures the adapter from stored settings and reads the user credentials. PrepareSyncAsync
 * sorts SnapTrade accounts into syncable, unmapped and broken links, and caller-supplied callbacks
 * let the user fix broken links or map new accounts. SyncAccountsAsync then walks the accounts one
 * at a time, and SyncAccountHoldingsAsync reconciles each account's positions with stored holdings
 * by symbol. The consumer key and user secret are kept encrypted in settings and decrypted on each
 * use.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Commands.AddLinkedBrokerAccounts;
using RenlaRa.Application.Investments.Commands.CreateBrokerConnection;
using RenlaRa.Application.Investments.Commands.CreateHolding;
using RenlaRa.Application.Investments.Commands.CreateSecurity;
using RenlaRa.Application.Investments.Commands.DeleteHolding;
using RenlaRa.Application.Investments.Commands.UpdateBrokerConnection;
using RenlaRa.Application.Investments.Commands.UpdateHolding;
using RenlaRa.Application.Investments.Commands.UpdateSecurityPrice;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllHoldings;
using RenlaRa.Application.Investments.Queries.GetBrokerConnection;
using RenlaRa.Application.Investments.Queries.GetSecurityBySymbol;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Domain.Investments;
using RenlaRa.Infrastructure.Banking.SnapTrade;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for syncing holdings from SnapTrade brokerage accounts.
/// </summary>
public class SnapTradeSyncService : ISnapTradeSyncService
{
    /// <summary>
    /// Shared for the service's lifetime; EnsureAdapterConfigured pushes fresh client credentials
    /// into it before GetConnectionPortalUrlAsync, SyncAsync and SyncAccountsAsync call SnapTrade.
    /// </summary>
    private readonly SnapTradeAdapter _adapter;
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    private readonly IScopedMediator _mediator;
    private readonly ILogger<SnapTradeSyncService> _logger;

    /// <summary>
    /// Set at the start of SyncAsync and cleared in its finally block, so a second call made while
    /// a run is active gets a failed result instead of starting.
    /// </summary>
    private bool _isSyncing;

    public bool IsSyncing => _isSyncing;

    /// <summary>
    /// Raised by SyncAccountsAsync once for each account that finishes without an exception,
    /// carrying running totals.
    /// </summary>
    public event EventHandler<HoldingsSyncProgressEventArgs>? SyncProgressChanged;
    /// <summary>
    /// Raised by SyncAsync after a run that reaches the sync stage, and from the general catch with
    /// Success false. It is not raised on cancellation or on the early returns for a run already
    /// active, missing credentials, a declined dialog or no accounts.
    /// </summary>
    public event EventHandler<HoldingsSyncCompletedEventArgs>? SyncCompleted;

    public SnapTradeSyncService(
        SnapTradeAdapter adapter,
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService,
        IScopedMediator mediator,
        ILogger<SnapTradeSyncService> logger)
    {
        _adapter = adapter;
        _settingsService = settingsService;
        _encryptionService = encryptionService;
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// Reads only the stored connection record; it makes no SnapTrade call and does not configure
    /// the adapter.
    /// </summary>
    public async Task<bool> IsConnectedAsync(CancellationToken cancellationToken = default)
    {
        // Check if we have a connection in the database
        try
        {
            var connection = await _mediator.Send(
                new GetBrokerConnectionQuery
                {
                    Provider = BrokerProvider.SnapTrade,
                    IncludeLinkedAccounts = false,
                },
                cancellationToken);

            // A stored connection counts as connected only when its status is Active. Any error
            // while querying is logged and reported as not connected.
            return connection is not null
                && connection.Status == BrokerConnectionStatus.Active;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error checking SnapTrade connection status");
            return false;
        }
    }

    /// <summary>
    /// On first use, when no user ID or secret is stored, registers a SnapTrade user and saves the
    /// ID and encrypted secret to settings, so later calls skip registration and reuse them.
    /// </summary>
    public async Task<string> GetConnectionPortalUrlAsync(CancellationToken cancellationToken = default)
    {
        // Configure adapter with current credentials
        EnsureAdapterConfigured();

        var (userId, userSecret) = GetSnapTradeCredentials();

        // If no user registered yet, register one first
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userSecret))
        {
            _logger.LogInformation("[SnapTradeSync] Registering new SnapTrade user");

            // Generate a unique user ID
            var renlaRaUserId = Guid.NewGuid().ToString("N")[..16];

            // The ID sent is the first 16 hex characters of a new GUID; the "N" format gives 32
            // hex digits with no hyphens.
            var response = await _adapter.RegisterUserAsync(renlaRaUserId, cancellationToken);

            // Save credentials
            _settingsService.SnapTradeUserId = response.UserId;
            // Only the encrypted secret is persisted, and GetSnapTradeCredentials decrypts it on
            // read. The plain values stay in local variables for the portal request below.
            _settingsService.SnapTradeUserSecret = _encryptionService.Encrypt(response.UserSecret);

            userId = response.UserId;
            userSecret = response.UserSecret;

            _logger.LogInformation("[SnapTradeSync] User registered: {UserId}", userId);
        }

        // Get connection portal URL
        var portalUrl = await _adapter.GetConnectionPortalUrlAsync(userId, userSecret, cancellationToken);

        _logger.LogInformation("[SnapTradeSync] Portal URL generated");

        return portalUrl;
    }

    /// <summary>
    /// The steps run in a fixed order: prepare and classify accounts, resolve broken links, map new
    /// accounts, sync holdings, record the sync time, then notify. Any step can end the run early
    /// with a result rather than an exception.
    /// </summary>
    public async Task<SnapTradeSyncResult> SyncAsync(
        SnapTradeSyncCallbacks callbacks,
        CancellationToken cancellationToken = default)
    {
        if (_isSyncing)
        {
            _logger.LogWarning("[SnapTradeSync] Sync already in progress");
            // This return happens before the try block, so the finally does not clear the flag
            // that the active run still owns.
            return SnapTradeSyncResult.Failed("Sync already in progress");
        }

        _isSyncing = true;

        try
        {
            // Credentials are configured and checked before anything is sent to SnapTrade; missing
            // credentials end the run here with a failed result.
            EnsureAdapterConfigured();

            var (userId, userSecret) = GetSnapTradeCredentials();

            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userSecret))
            {
                _logger.LogWarning("[SnapTradeSync] SnapTrade not configured");
                return SnapTradeSyncResult.Failed("SnapTrade not configured. Please connect in Settings.");
            }

            // Phase 1: Prepare sync - check for broken links and unmapped accounts
            var (accountsToSync, unmappedAccounts, brokenLinks, connectionId) =
                await PrepareSyncAsync(userId, userSecret, cancellationToken);

            // Handle broken links - show dialog and potentially recheck after user fixes them
            if (brokenLinks is { Count: > 0 })
            {
                // A broken link is an enabled, locally mapped link whose external ID is missing
                // from SnapTrade's account list. With no ShowBrokenLinksDialog callback, the links
                // are only logged and the run continues with the other accounts.
                _logger.LogInformation("[SnapTradeSync] Found {Count} broken links", brokenLinks.Count);

                if (callbacks.ShowBrokenLinksDialog is not null)
                {
                    // If the user confirms, PrepareSyncAsync runs once more and its result
                    // replaces all four values. There is no loop, so links still broken after the
                    // recheck are not shown again and their accounts are not synced.
                    var userClickedFix = await callbacks.ShowBrokenLinksDialog(brokenLinks);

                    if (!userClickedFix)
                    {
                        // User cancelled - abort sync
                        return new SnapTradeSyncResult { Success = false, WasCancelled = true, HasBrokenLinks = true };
                    }

                    // User clicked "Fix Connection" and reconnected - recheck for broken links
                    (accountsToSync, unmappedAccounts, brokenLinks, connectionId) =
                        await PrepareSyncAsync(userId, userSecret, cancellationToken);
                }
            }

            // Handle unmapped accounts - show mapping dialog
            if (unmappedAccounts is { Count: > 0 })
            {
                // Unmapped accounts are SnapTrade accounts with no linked record at all, or every
                // account when no connection is stored. With no mapping callback they are left out
                // of this run.
                _logger.LogInformation("[SnapTradeSync] Found {Count} unmapped accounts", unmappedAccounts.Count);

                if (callbacks.ShowAccountMappingDialog is not null)
                {
                    // A null result means the user cancelled. An empty list goes ahead, creating
                    // the connection if needed and saving zero mappings.
                    var mappedAccounts = await callbacks.ShowAccountMappingDialog(unmappedAccounts, connectionId);

                    if (mappedAccounts is null)
                    {
                        // User cancelled
                        return new SnapTradeSyncResult { Success = false, WasCancelled = true, HasUnmappedAccounts = true };
                    }

                    // Create or get broker connection
                    if (connectionId is null)
                    {
                        // The secret is passed exactly as stored in settings, still encrypted,
                        // which matches UserSecretEncrypted. The institution name comes from the
                        // first unmapped account.
                        var encryptedSecret = _settingsService.SnapTradeUserSecret;

                        // connectionId is null here only when PrepareSyncAsync found no stored
                        // connection, so this is the first time one is created.
                        connectionId = await _mediator.Send(
                            new CreateBrokerConnectionCommand
                            {
                                UserId = userId,
                                UserSecretEncrypted = encryptedSecret,
                                Provider = BrokerProvider.SnapTrade,
                                InstitutionName = unmappedAccounts.FirstOrDefault()?.InstitutionName,
                            },
                            cancellationToken);

                        _logger.LogInformation("[SnapTradeSync] Created broker connection {ConnectionId}", connectionId);
                    }

                    // Save the user's account mappings
                    var savedCount = await _mediator.Send(
                        new AddLinkedBrokerAccountsCommand
                        {
                            ConnectionId = connectionId.Value,
                            Accounts = mappedAccounts.Select(m => new LinkedBrokerAccountInput
                            {
                                ExternalAccountId = m.ExternalId,
                                Name = m.DisplayName,
                                InternalAccountId = m.InternalAccountId,
                                IsEnabled = true,
                            }).ToList(),
                        },
                        cancellationToken);

                    _logger.LogInformation("[SnapTradeSync] Saved {Count} linked account mappings", savedCount);

                    // After mapping, the newly mapped accounts are added to the previously linked
                    // accounts, so both are synced in this run.
                    accountsToSync = (accountsToSync ?? new List<BrokerSyncAccountInfo>())
                        .Concat(mappedAccounts)
                        .ToList();
                }
            }

            // A null or empty list ends as a success without a progress dialog, without the
            // SyncCompleted event, without OnSyncCompleted and without recording a sync time.
            if (accountsToSync is null || accountsToSync.Count == 0)
            {
                _logger.LogWarning("[SnapTradeSync] No accounts to sync");
                return new SnapTradeSyncResult { Success = true };
            }

            // Create and show progress dialog
            var progressDialog = new SyncProgressDialogViewModel(_logger as ILogger<SyncProgressDialogViewModel>);
            // Every account row is created before syncing starts, so SyncAccountsAsync can mark
            // each one as syncing, complete or failed by external ID.
            progressDialog.Initialize(accountsToSync.Select(a => (a.ExternalId, a.DisplayName, a.InternalAccountId)));
            callbacks.ShowProgressDialog?.Invoke(progressDialog);

            // Sync each account
            var (updatedHoldings, newSecurities) = await SyncAccountsAsync(
                accountsToSync,
                progressDialog,
                cancellationToken);

            // Runs whether the loop finished every account or stopped early on cancellation.
            progressDialog.Complete();

            // Update last sync time
            if (connectionId.HasValue)
            {
                // The successful sync is recorded even when some accounts failed or the user
                // cancelled partway, because SyncAccountsAsync catches errors per account and does
                // not throw for them.
                await _mediator.Send(
                    new UpdateBrokerConnectionCommand
                    {
                        ConnectionId = connectionId.Value,
                        RecordSuccessfulSync = true,
                    },
                    cancellationToken);
            }

            // A run stopped from the progress dialog still reports Success true, with WasCancelled
            // showing the early stop.
            SyncCompleted?.Invoke(this,
                new HoldingsSyncCompletedEventArgs
                {
                    Success = true,
                    HoldingsUpdated = updatedHoldings,
                    NewSecurities = newSecurities,
                    WasCancelled = progressDialog.WasCancelled,
                });

            if (callbacks.OnSyncCompleted is not null)
            {
                // An exception thrown by this callback falls into the general catch below, so the
                // returned result becomes a failure.
                await callbacks.OnSyncCompleted();
            }

            return new SnapTradeSyncResult
            {
                Success = true,
                UpdatedHoldings = updatedHoldings,
                NewSecurities = newSecurities,
                WasCancelled = progressDialog.WasCancelled,
            };
        }
        catch (OperationCanceledException)
        {
            // This catch must stay above catch (Exception), which would also match it; the
            // compiler rejects the reverse order. A cancellation returns a Cancelled result
            // without raising SyncCompleted.
            _logger.LogInformation("[SnapTradeSync] Sync cancelled");
            return SnapTradeSyncResult.Cancelled();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[SnapTradeSync] Sync failed: {Message}", ex.Message);
            SyncCompleted?.Invoke(this, new HoldingsSyncCompletedEventArgs
            {
                Success = false,
                ErrorMessage = ex.Message
            });
            return SnapTradeSyncResult.Failed(ex.Message);
        }
        finally
        {
            // Clears the flag on every exit from the try block, including each early return and
            // each exception.
            _isSyncing = false;
        }
    }

    /// <summary>
    /// Public, so it can be called without SyncAsync. It re-reads the credentials and throws if
    /// they are missing, instead of returning a result. Accounts run one after another. A failing
    /// account is logged and marked in the dialog, and the loop moves on. Only updated-holding and
    /// new-security totals are returned; deletions are only logged.
    /// </summary>
    public async Task<(int UpdatedHoldings, int NewSecurities)> SyncAccountsAsync(
        IReadOnlyList<BrokerSyncAccountInfo> accountsToSync,
        SyncProgressDialogViewModel progressDialog,
        CancellationToken cancellationToken = default)
    {
        EnsureAdapterConfigured();

        var (userId, userSecret) = GetSnapTradeCredentials();

        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userSecret))
        {
            throw new InvalidOperationException("SnapTrade credentials not configured");
        }

        _logger.LogInformation("[SnapTradeSync] Starting sync for {Count} accounts", accountsToSync.Count);

        var totalUpdated = 0;
        var totalNewSecurities = 0;
        var totalDeleted = 0;
        var completedCount = 0;

        foreach (var account in accountsToSync)
        {
            // Cancellation is checked only between accounts. A cancellation exception raised
            // inside an account is caught below as that account's error, and this check then ends
            // the loop.
            if (cancellationToken.IsCancellationRequested || progressDialog.WasCancelled)
            {
                break;
            }

            try
            {
                progressDialog.SetAccountSyncing(account.ExternalId);

                var (updated, newSecurities, deleted) = await SyncAccountHoldingsAsync(
                    userId,
                    userSecret,
                    account,
                    progressDialog,
                    cancellationToken);

                totalUpdated += updated;
                totalNewSecurities += newSecurities;
                totalDeleted += deleted;

                progressDialog.SetAccountComplete(account.ExternalId, updated, 0);
                completedCount++;

                // Failed accounts neither raise this event nor advance completedCount. For
                // example, with three accounts where the second throws, the events report 1 of 3
                // and 2 of 3.
                SyncProgressChanged?.Invoke(
                    this,
                    new HoldingsSyncProgressEventArgs
                    {
                        CompletedAccounts = completedCount,
                        TotalAccounts = accountsToSync.Count,
                        CurrentAccountName = account.DisplayName,
                        TotalHoldingsUpdated = totalUpdated,
                        TotalNewSecurities = totalNewSecurities,
                    });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[SnapTradeSync] Error syncing account {AccountId}: {Message}",
                    account.ExternalId, ex.Message);
                progressDialog.SetAccountError(account.ExternalId, ex.Message);
            }
        }

        _logger.LogInformation("[SnapTradeSync] Sync complete: {Updated} holdings updated, {New} securities created, {Deleted} holdings removed",
            totalUpdated, totalNewSecurities, totalDeleted);

        return (totalUpdated, totalNewSecurities);
    }

    /// <summary>
    /// Reads the client ID and encrypted consumer key on every call, so changes to settings take
    /// effect on the next operation. An empty stored key becomes an empty string without calling
    /// Decrypt.
    /// </summary>
    private void EnsureAdapterConfigured()
    {
        var clientId = _settingsService.SnapTradeClientId;
        var encryptedConsumerKey = _settingsService.SnapTradeConsumerKey;

        var consumerKey = !string.IsNullOrEmpty(encryptedConsumerKey)
            ? _encryptionService.Decrypt(encryptedConsumerKey)
            : string.Empty;

        _adapter.ConfigureCredentials(clientId, consumerKey);
    }

    /// <summary>
    /// Returns (null, null) when either value is missing, so callers need a single check. Otherwise
    /// the secret is decrypted; callers also reject an empty decrypted secret.
    /// </summary>
    private (string? UserId, string? UserSecret) GetSnapTradeCredentials()
    {
        var userId = _settingsService.SnapTradeUserId;
        var encryptedSecret = _settingsService.SnapTradeUserSecret;

        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(encryptedSecret))
        {
            return (null, null);
        }

        var userSecret = _encryptionService.Decrypt(encryptedSecret);
        return (userId, userSecret);
    }

    /// <summary>
    /// Prepares for sync by fetching accounts, checking connections, and identifying unmapped accounts.
    /// </summary>
    private async Task<(
        List<BrokerSyncAccountInfo>? AccountsToSync,
        List<ExternalBrokerAccount>? UnmappedAccounts,
        List<LinkedBrokerAccountDto>? BrokenLinks,
        Guid? ConnectionId)> PrepareSyncAsync(
        string userId,
        string userSecret,
        CancellationToken cancellationToken)
    {
        // Fetch ALL accounts from SnapTrade
        var allSnapTradeAccounts = await _adapter.GetAccountsAsync(userId, userSecret, cancellationToken);
        _logger.LogDebug("[SnapTradeSync] Fetched {Count} accounts from SnapTrade", allSnapTradeAccounts.Count);

        // Linked accounts are loaded here because the classification below needs them.
        var connection = await _mediator.Send(
            new GetBrokerConnectionQuery
            {
                Provider = BrokerProvider.SnapTrade,
                IncludeLinkedAccounts = true
            },
            cancellationToken);

        // With no stored connection, the sync list, broken links and connection ID are all null.
        // The unmapped list holds every SnapTrade account and may be empty, in which case
        // SyncAsync skips mapping. The currency defaults to "USD" when the balance total or its
        // currency is missing.
        if (connection is null)
        {
            // No connection in database - all accounts are unmapped
            var unmapped = allSnapTradeAccounts.Select(a => new ExternalBrokerAccount(
                ExternalId: a.Id,
                Name: a.Name,
                InstitutionName: a.InstitutionName,
                AccountType: a.Meta?.Type,
                Mask: ExtractMask(a.Number),
                TotalValue: a.Balance?.Total?.Amount,
                CashBalance: a.Balance?.Cash?.Amount,
                Currency: a.Balance?.Total?.Currency ?? "USD"
            )).ToList();

            return (null, unmapped, null, null);
        }

        // Separate accounts into categories
        var brokenLinks = new List<LinkedBrokerAccountDto>();
        var unmappedAccounts = new List<ExternalBrokerAccount>();
        var accountsToSync = new List<BrokerSyncAccountInfo>();

        // A set of SnapTrade IDs gives a constant-time existence test for each linked record
        // below.
        var snapTradeAccountIds = allSnapTradeAccounts.Select(a => a.Id).ToHashSet();

        // Each linked record ends up in exactly one group: skipped when disabled, skipped when not
        // tied to a local account, broken, or syncable. Skipped records still count as linked
        // below, so they never reappear as unmapped.
        foreach (var linkedAccount in connection.LinkedAccounts)
        {
            if (!linkedAccount.IsEnabled)
            {
                continue; // Skip disabled accounts
            }

            if (linkedAccount.InternalAccountId is null)
            {
                continue; // Skip accounts not linked to local account
            }

            // Check if this linked account still exists in SnapTrade
            if (!snapTradeAccountIds.Contains(linkedAccount.ExternalAccountId))
            {
                brokenLinks.Add(linkedAccount);
            }
            else
            {
                // Built positionally from the external ID, display name, local account ID and the
                // linked record's own ID.
                accountsToSync.Add(new BrokerSyncAccountInfo(
                    linkedAccount.ExternalAccountId,
                    linkedAccount.DisplayName,
                    linkedAccount.InternalAccountId.Value,
                    linkedAccount.Id));
            }
        }

        // Find SnapTrade accounts that aren't linked at all
        var linkedExternalIds = connection.LinkedAccounts.Select(a => a.ExternalAccountId).ToHashSet();

        // Example: SnapTrade returns A, B and C; the stored links are A (enabled, mapped), D
        // (enabled, mapped) and C (disabled). A is synced, D is broken, C is skipped and B is
        // unmapped.
        foreach (var snapTradeAccount in allSnapTradeAccounts)
        {
            if (!linkedExternalIds.Contains(snapTradeAccount.Id))
            {
                unmappedAccounts.Add(new ExternalBrokerAccount(
                    ExternalId: snapTradeAccount.Id,
                    Name: snapTradeAccount.Name,
                    InstitutionName: snapTradeAccount.InstitutionName,
                    AccountType: snapTradeAccount.Meta?.Type,
                    Mask: ExtractMask(snapTradeAccount.Number),
                    TotalValue: snapTradeAccount.Balance?.Total?.Amount,
                    CashBalance: snapTradeAccount.Balance?.Cash?.Amount,
                    Currency: snapTradeAccount.Balance?.Total?.Currency ?? "USD"
                ));
            }
        }

        // Empty unmapped and broken lists become null, which matches the pattern checks in
        // SyncAsync. The sync list is returned even when it is empty.
        return (
            accountsToSync,
            unmappedAccounts.Count > 0 ? unmappedAccounts : null,
            brokenLinks.Count > 0 ? brokenLinks : null,
            connection.Id);
    }

    /// <summary>
    /// Reconciles one account by symbol: it fetches positions and stored holdings, updates or
    /// creates a holding per position, refreshes the price, then deletes stored holdings the broker
    /// no longer reports. Symbols are compared case-insensitively. If two stored holdings share a
    /// symbol, ToDictionary throws ArgumentException, which SyncAccountsAsync records as this
    /// account's error.
    /// </summary>
    private async Task<(int Updated, int NewSecurities, int Deleted)> SyncAccountHoldingsAsync(
        string userId,
        string userSecret,
        BrokerSyncAccountInfo account,
        SyncProgressDialogViewModel progressDialog,
        CancellationToken cancellationToken)
    {
        // Get holdings from SnapTrade
        var positions = await _adapter.GetPositionsAsync(
            userId,
            userSecret,
            account.ExternalId,
            cancellationToken);

        _logger.LogDebug("[SnapTradeSync] Account {Account} has {Count} positions",
            account.DisplayName, positions.Count);

        // Get existing holdings for this account from RenlaRa
        var existingHoldings = await _mediator.Send(
            new GetAllHoldingsQuery { AccountId = account.InternalAccountId },
            cancellationToken);

        // Index existing holdings by symbol for quick lookup
        var existingBySymbol = existingHoldings
            .Where(h => !string.IsNullOrEmpty(h.Symbol))
            .ToDictionary(h => h.Symbol!, h => h, StringComparer.OrdinalIgnoreCase);

        // Track which symbols we've seen from the broker (to find removed holdings)
        var brokerSymbols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var updated = 0;
        var newSecurities = 0;
        var deleted = 0;

        foreach (var position in positions)
        {
            // The symbol sits three levels deep. A position without one is skipped and not added
            // to brokerSymbols.
            var symbol = position.Symbol?.Symbol?.Symbol;
            if (string.IsNullOrEmpty(symbol))
            {
                _logger.LogWarning("[SnapTradeSync] Skipping position with no symbol");
                continue;
            }

            brokerSymbols.Add(symbol);

            // Ensure security exists in our database (auto-creates if needed)
            var (securityId, isNewSecurity) = await EnsureSecurityExistsAsync(position, cancellationToken);
            // Securities are looked up by symbol across the whole store, not per account, so a
            // security created for one account is reused for others.
            if (isNewSecurity)
            {
                newSecurities++;
            }

            // Check if holding exists for this symbol
            if (existingBySymbol.TryGetValue(symbol, out var existingHolding))
            {
                // Update existing holding
                await _mediator.Send(
                    new UpdateHoldingCommand
                    {
                        HoldingId = existingHolding.Id,
                        Shares = position.TotalUnits,
                        CostBasis = (position.AveragePurchasePrice ?? 0) * position.TotalUnits,
                    },
                    cancellationToken);
                // Both branches set the cost basis to average purchase price times units: 8 units
                // at 12.50 gives 100, and a missing average price gives 0. The security's price is
                // refreshed after each position, whichever branch ran.
                updated++;
            }
            else
            {
                // Create new holding
                await _mediator.Send(
                    new CreateHoldingCommand
                    {
                        AccountId = account.InternalAccountId,
                        SecurityId = securityId,
                        Shares = position.TotalUnits,
                        CostBasis = (position.AveragePurchasePrice ?? 0) * position.TotalUnits,
                        PurchaseDate = null,
                    },
                    cancellationToken);
                // Creations count toward Updated too, so it equals the number of positions
                // written.
                updated++;
            }

            // Update security price
            await _mediator.Send(
                new UpdateSecurityPriceCommand
                {
                    SecurityId = securityId,
                    Price = position.Price,
                    PriceDate = DateTime.UtcNow,
                    RecordHistory = true, // Enable history tracking during sync
                },
                cancellationToken);
        }

        // Remove holdings that are no longer in the brokerage account
        foreach (var existingHolding in existingHoldings)
        {
            // Holdings without a symbol are never deleted here. Example: stored AAPL, msft and VTI
            // against broker AAPL and MSFT removes only VTI, because matching ignores case.
            if (!string.IsNullOrEmpty(existingHolding.Symbol) &&
                !brokerSymbols.Contains(existingHolding.Symbol))
            {
                _logger.LogInformation(
                    "[SnapTradeSync] Removing holding {Symbol} - no longer in brokerage",
                    existingHolding.Symbol);

                await _mediator.Send(
                    new DeleteHoldingCommand(existingHolding.Id),
                    cancellationToken);
                deleted++;
            }
        }

        // SyncAccountsAsync adds Deleted to a total that it only logs.
        return (updated, newSecurities, deleted);
    }

    /// <summary>
    /// Ensures a security exists for the given position, creating one if needed.
    /// </summary>
    private async Task<(Guid SecurityId, bool IsNew)> EnsureSecurityExistsAsync(
        SnapTradePosition position,
        CancellationToken cancellationToken)
    {
        // The throw covers a null symbol; SyncAccountHoldingsAsync already skips null or empty
        // symbols before calling here.
        var innerSymbol = position.Symbol?.Symbol;
        var symbol = innerSymbol?.Symbol
            ?? throw new InvalidOperationException("Position has no symbol");

        // Try to find existing security
        var existingSecurity = await _mediator.Send(
            new GetSecurityBySymbolQuery { Symbol = symbol },
            cancellationToken);

        // An existing security is reused as it is. SnapTrade's name and type are applied only on
        // creation, and the caller updates the price.
        if (existingSecurity is not null)
        {
            return (existingSecurity.Id, false);
        }

        // Security doesn't exist - create it
        var securityType = MapSecurityType(innerSymbol?.Type?.Code);

        // The name falls back to the symbol when SnapTrade gives no description, and the initial
        // price is the position's current price.
        var newSecurity = await _mediator.Send(
            new CreateSecurityCommand
            {
                Symbol = symbol,
                Name = innerSymbol?.Description ?? symbol,
                Type = securityType,
                InitialPrice = position.Price,
            },
            cancellationToken);

        _logger.LogInformation(
            "[SnapTradeSync] Created new security: {Symbol} ({Name})",
            symbol,
            innerSymbol?.Description);

        return (newSecurity.Id, true);
    }

    /// <summary>
    /// Turns the SnapTrade type code read in EnsureSecurityExistsAsync into a local SecurityType;
    /// for example, BOND becomes FixedIncome and EQ becomes Equity.
    /// </summary>
    private static SecurityType MapSecurityType(string? code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return SecurityType.Other;
        }

        // Codes are compared after converting to upper case, so "etf" and "Etf" both map to Etf.
        // Unknown, null or empty codes become Other.
        return code.ToUpperInvariant() switch
        {
            "STOCK" or "EQ" or "EQUITY" => SecurityType.Equity,
            "ETF" => SecurityType.Etf,
            "MF" or "MUTUAL_FUND" or "MUTUALFUND" => SecurityType.MutualFund,
            "BOND" => SecurityType.FixedIncome,
            "OPTION" => SecurityType.Option,
            "CRYPTO" or "CRYPTOCURRENCY" => SecurityType.Crypto,
            "CASH" => SecurityType.Cash,
            _ => SecurityType.Other,
        };
    }

    /// <summary>
    /// Extracts a mask from an account number string.
    /// Handles both "****1234" format and raw "1234" format.
    /// </summary>
    private static string? ExtractMask(string? accountNumber)
    {
        // A null or empty number gives no mask on the ExternalBrokerAccount.
        if (string.IsNullOrEmpty(accountNumber))
        {
            return null;
        }

        // If it already has the **** prefix, use it directly
        if (accountNumber.StartsWith("****"))
        {
            // A value such as "****1234" is returned whole; a value with fewer stars, such as
            // "**1234", falls through and yields "1234".
            return accountNumber;
        }

        // Otherwise, take the last 4 characters
        if (accountNumber.Length >= 4)
        {
            // For example, "12345678" gives "5678".
            return accountNumber[^4..];
        }

        // Values shorter than four characters, such as "123", are returned unchanged.
        return accountNumber;
    }
}
