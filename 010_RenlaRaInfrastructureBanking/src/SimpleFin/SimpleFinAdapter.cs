/*
 * Links bank accounts through the SimpleFin Bridge service over HTTP. A pasted setup token is
 * decoded into a claim URL, which is posted once to get a long-lived access URL, and that access
 * URL then authorizes every account and transaction read. Validation, discovery and both
 * transaction methods call the /accounts endpoint, and BuildAuthenticatedRequest turns credentials
 * embedded in the access URL into a Basic authorization header. Responses are deserialized into
 * SimpleFinAccountsResponse and mapped into ExternalAccount and ExternalTransaction records.
 * LastConnectionErrors is shared instance state: GetAccountsAsync replaces it, while
 * GetAllTransactionsAsync only adds to it, so reading accounts and then transactions collects
 * errors from both calls.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Banking.SimpleFin;

/// <summary>
/// SimpleFin Bridge adapter - simpler, non-commercial alternative to Plaid.
/// Users create accounts at https://bridge.simplefin.org and link their banks.
/// </summary>
public class SimpleFinAdapter : ISetupTokenAdapter, IBankConnectionAdapter
{
    /// <summary>
    /// Every request goes through this injected client. A timeout set on it reaches
    /// GetAllTransactionsAsync as a TaskCanceledException wrapping a TimeoutException.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly SimpleFinOptions _options;
    private readonly ILogger<SimpleFinAdapter> _logger;

    public BankProvider Provider => BankProvider.SimpleFIN;
    /// <summary>
    /// Comes straight from the BridgeUrl option, so changing the configured bridge changes where
    /// users are sent.
    /// </summary>
    public string SetupPortalUrl => _options.BridgeUrl;

    public string SetupInstructions => "1. Click 'Open SimpleFin' to visit SimpleFin Bridge\n2. Link your bank accounts on SimpleFin's website\n3. Copy the setup token that SimpleFin generates\n4. Paste the token below and click Connect";

    /// <summary>
    /// Optional error messages from the last SimpleFIN response.
    /// These may indicate one or more accounts failed to sync.
    /// </summary>
    public IReadOnlyList<string> LastConnectionErrors { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// IOptions.Value is read once here, so this instance keeps the options it was built with.
    /// </summary>
    public SimpleFinAdapter(
        HttpClient httpClient,
        IOptions<SimpleFinOptions> options,
        ILogger<SimpleFinAdapter> logger)
    {
        _httpClient = httpClient;
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// Exchanges a SimpleFin setup token for an access URL.
    /// The setup token is one-time use.
    /// </summary>
    public async Task<SetupTokenExchangeResult> ExchangeSetupTokenAsync(string setupToken, CancellationToken ct = default)
    {
        // Null, empty or whitespace-only input fails before any decoding and is reported with the
        // InvalidUrl error type, not InvalidToken.
        if (string.IsNullOrWhiteSpace(setupToken))
        {
            return SetupTokenExchangeResult.Failed("Please paste your SimpleFin setup token.", SetupTokenErrorType.InvalidUrl);
        }

        // The setup token is Base64-encoded claim URL
        string claimUrl;
        try
        {
            // Trimming drops stray spaces and line breaks from the paste. Malformed Base64 makes
            // DecodeSetupToken throw FormatException, which the catch below turns into a failed
            // result instead of an exception.
            claimUrl = DecodeSetupToken(setupToken.Trim());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to decode SimpleFin setup token");
            return SetupTokenExchangeResult.Failed("Invalid setup token format. Please copy the complete token from SimpleFin.", SetupTokenErrorType.InvalidUrl);
        }

        // Decoding can succeed and still yield arbitrary text, so the result must pass
        // IsValidClaimUrl before any request is sent to it.
        if (!IsValidClaimUrl(claimUrl))
        {
            _logger.LogWarning("Invalid SimpleFin claim URL after decoding: {Url}",
                claimUrl?[..Math.Min(50, claimUrl?.Length ?? 0)]);
            return SetupTokenExchangeResult.Failed("Invalid setup token. Please copy the complete token from SimpleFin.", SetupTokenErrorType.InvalidToken);
        }

        try
        {
            _logger.LogInformation("Exchanging SimpleFin setup token...");
            _logger.LogDebug("Decoded claim URL host: {Host}", new Uri(claimUrl).Host);

            // The claim URL is posted to as given, with no authorization header, unlike the later
            // /accounts calls.
            using var request = new HttpRequestMessage(HttpMethod.Post, claimUrl);
            // SimpleFin requires Content-Length: 0 for token exchange
            request.Content = new StringContent(string.Empty);

            var response = await _httpClient.SendAsync(request, ct);

            _logger.LogDebug("Claim response status: {StatusCode}", response.StatusCode);

            // Failure statuses become results, not exceptions: 403 means expired, 404 not found,
            // 410 already claimed, and any other code becomes Unknown with the status in the
            // message.
            if (!response.IsSuccessStatusCode)
            {
                var result = response.StatusCode switch
                {
                    System.Net.HttpStatusCode.Forbidden => SetupTokenExchangeResult.Failed("This setup token has expired. Please generate a new one from SimpleFin.", SetupTokenErrorType.ExpiredToken),
                    System.Net.HttpStatusCode.NotFound => SetupTokenExchangeResult.Failed("Setup token not found. Please check the URL and try again.", SetupTokenErrorType.InvalidUrl),
                    System.Net.HttpStatusCode.Gone => SetupTokenExchangeResult.Failed("This setup token has already been used. Please generate a new one from SimpleFin.", SetupTokenErrorType.AlreadyUsed),
                    _ => SetupTokenExchangeResult.Failed($"SimpleFin returned an error: {response.StatusCode}", SetupTokenErrorType.Unknown)
                };

                _logger.LogWarning("SimpleFin token exchange failed: {StatusCode}", response.StatusCode);
                return result;
            }

            // Response is the access URL itself (contains embedded credentials)
            var accessUrl = await response.Content.ReadAsStringAsync(ct);

            // Trim whitespace and validate
            accessUrl = accessUrl.Trim();

            _logger.LogDebug("Access URL response length: {Length}, starts with https: {StartsHttps}",
                accessUrl?.Length ?? 0, accessUrl?.StartsWith("https://") ?? false);

            if (string.IsNullOrEmpty(accessUrl) || !accessUrl.StartsWith("https://"))
            {
                _logger.LogWarning("SimpleFin returned invalid access URL. Response: {Response}",
                    accessUrl?[..Math.Min(100, accessUrl?.Length ?? 0)]);
                return SetupTokenExchangeResult.Failed("SimpleFin returned an invalid response. Please try again.", SetupTokenErrorType.Unknown);
            }

            // Log the host for debugging
            try
            {
                // A Uri parse failure here changes only the log line; the exchange still counts as
                // successful.
                var uri = new Uri(accessUrl);
                _logger.LogInformation("SimpleFin token exchange successful. Host: {Host}, Path: {Path}",
                    uri.Host, uri.AbsolutePath);
            }
            catch
            {
                _logger.LogInformation("SimpleFin token exchange successful, fetching accounts...");
            }

            // Immediately fetch accounts to discover everything SimpleFin has available
            List<ExternalAccount> accounts;
            try
            {
                // ToList forces the lazily mapped sequence right away. Any mapping error is
                // therefore raised inside this try and handled by the catch below, not in the
                // caller.
                accounts = (await GetAccountsAsync(accessUrl, ct)).ToList();
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // The claim is already spent, so keep the access URL and report no accounts yet.
                _logger.LogWarning(ex, "SimpleFin account discovery failed after token exchange");
                accounts = new List<ExternalAccount>();
            }

            _logger.LogInformation("SimpleFin discovered {Count} account(s)", accounts.Count);

            // The access URL is returned even with zero accounts. Per the 410 branch above, a
            // claim cannot be used again, so callers must keep this URL.
            return SetupTokenExchangeResult.Succeeded(accessUrl, accounts);
        }
        catch (TaskCanceledException) when (ct.IsCancellationRequested)
        {
            // Only caller-requested cancellation propagates. A TaskCanceledException with no
            // cancelled token, such as an HttpClient timeout, falls through to the generic handler
            // and becomes Unknown.
            throw;
        }
        catch (HttpRequestException ex)
        {
            // Connection-level failures such as DNS or refused connections raise
            // HttpRequestException and are reported as NetworkError.
            _logger.LogError(ex, "Network error during SimpleFin token exchange");
            return SetupTokenExchangeResult.Failed("Unable to connect to SimpleFin. Please check your internet connection.", SetupTokenErrorType.NetworkError);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error during SimpleFin token exchange");
            return SetupTokenExchangeResult.Failed($"An unexpected error occurred: {ex.Message}", SetupTokenErrorType.Unknown);
        }
    }

    /// <summary>
    /// Validates that an access URL still works.
    /// </summary>
    public async Task<bool> ValidateAccessUrlAsync(string accessUrl, CancellationToken ct = default)
    {
        try
        {
            _logger.LogDebug("Validating SimpleFin access URL...");
            // Returns true only when at least one account comes back. GetAccountsAsync answers
            // many failures with an empty list, so a bridge with no accounts and a failed parse
            // both read as invalid. Thrown errors, such as the expired-credentials exception, also
            // give false through the catch.
            var accounts = await GetAccountsAsync(accessUrl, ct);
            var isValid = accounts.Any();
            _logger.LogDebug("SimpleFin access URL validation: {IsValid}, accounts: {Count}",
                isValid, accounts.Count());
            return isValid;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "SimpleFin access URL validation failed");
            return false;
        }
    }

    /// <summary>
    /// Tests connection by validating the access URL.
    /// </summary>
    public async Task<bool> TestConnectionAsync(string accessToken, CancellationToken ct = default)
    {
        // The token passed here is the access URL returned by ExchangeSetupTokenAsync, handed on
        // unchanged.
        return await ValidateAccessUrlAsync(accessToken, ct);
    }

    /// <summary>
    /// Gets all accounts from SimpleFin Bridge.
    /// </summary>
    public async Task<IEnumerable<ExternalAccount>> GetAccountsAsync(string accessUrl, CancellationToken ct = default)
    {
        try
        {
            // Checked first so that a cancelled call fails before the URL is parsed or a request
            // is built.
            ct.ThrowIfCancellationRequested();

            // Credentials move from the URL into a header, so the URL logged next carries none.
            var (accountsUrl, authHeader) = BuildAuthenticatedRequest(accessUrl, "/accounts");

            _logger.LogDebug("Fetching SimpleFin accounts from: {Url}", accountsUrl);

            using var request = new HttpRequestMessage(HttpMethod.Get, accountsUrl);
            if (authHeader is not null)
            {
                request.Headers.Authorization = authHeader;
            }

            var response = await _httpClient.SendAsync(request, ct);
            // The body is read before the status check so that a failure can log up to 500
            // characters of it.
            var json = await response.Content.ReadAsStringAsync(ct) ?? string.Empty;

            _logger.LogDebug("SimpleFin response status: {Status}, body length: {Length}",
                response.StatusCode, json.Length);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("SimpleFin accounts request failed: {Status} - {Body}",
                    response.StatusCode, json[..Math.Min(500, json.Length)]);

                // 401 and 403 both mean the access URL's credentials no longer work. They raise
                // SimpleFinAuthenticationException so callers can prompt a reconnect; any other
                // failing status raises a general SimpleFinException.
                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden ||
                    response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new SimpleFinAuthenticationException(
                        "Your SimpleFin access token has expired or been revoked. Please reconnect in Settings → Connections → SimpleFin.");
                }

                throw new SimpleFinException($"SimpleFin request failed: {response.StatusCode}");
            }

            // Capture any errors from the response (e.g., connection sync failures)
            var parsed = JsonSerializer.Deserialize<SimpleFinAccountsResponse>(json);

            if (parsed?.Errors is { Count: > 0 })
            {
                foreach (var simpleFinError in parsed.Errors)
                {
                    _logger.LogWarning("SimpleFin error: {Error}", simpleFinError);
                }
                // The list is replaced, not merged, so errors from earlier calls are dropped. A
                // response without errors resets it to empty.
                LastConnectionErrors = parsed.Errors.AsReadOnly();
            }
            else
            {
                LastConnectionErrors = Array.Empty<string>();
            }

            // LastConnectionErrors is already updated at this point, so errors explaining an empty
            // result stay readable after this early return.
            if (parsed?.Accounts == null || parsed.Accounts.Count == 0)
            {
                _logger.LogInformation("SimpleFin returned no accounts. Response: {Json}",
                    json[..Math.Min(1000, json.Length)]);
                return Array.Empty<ExternalAccount>();
            }

            _logger.LogInformation("SimpleFin returned {Count} account(s)", parsed.Accounts.Count);
            foreach (var account in parsed.Accounts)
            {
                _logger.LogDebug(
                    "[SimpleFIN RAW] Account: Id={Id}, Name={Name}, Currency={Currency}, Balance={Balance}, AvailableBalance={AvailableBalance}, BalanceDate={BalanceDate}, Org.Name={OrgName}, Org.Domain={OrgDomain}, TransactionCount={TxCount}",
                    account.Id, account.Name, account.Currency, account.Balance, account.AvailableBalance ?? "(null)",
                    DateTimeOffset.FromUnixTimeSeconds(account.BalanceDate).ToString("yyyy-MM-dd HH:mm:ss"),
                    account.Org?.Name ?? "(null)", account.Org?.Domain ?? "(null)", account.Transactions?.Count ?? 0);
            }
            // The mapping is deferred. MapToExternalAccount runs only when the caller enumerates
            // the result, outside this method's catch blocks.
            return parsed.Accounts.Select(MapToExternalAccount);
        }
        catch (TaskCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (SimpleFinException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Errors other than cancellation and the rethrown SimpleFinException, for example a
            // blank access URL or bad JSON, are logged and yield an empty list.
            _logger.LogError(ex, "Error getting SimpleFin accounts");
            return Array.Empty<ExternalAccount>();
        }
    }

    /// <summary>
    /// Gets transactions for an account since a specific date.
    /// </summary>
    public async Task<IEnumerable<ExternalTransaction>> GetTransactionsAsync(
        string accessToken,
        string accountId,
        DateTime? since = null,
        CancellationToken ct = default)
    {
        try
        {
            // Each call fetches every account's transactions for the whole range and filters in
            // memory by exact AccountId. Syncing N accounts through this method therefore makes N
            // full requests.
            ct.ThrowIfCancellationRequested();

            var allTransactions = await GetAllTransactionsAsync(accessToken, since, ct);
            return allTransactions.Where(t => t.AccountId == accountId);
        }
        catch (TaskCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Every failure lands here, including the SimpleFinException and
            // SimpleFinTimeoutException that GetAllTransactionsAsync throws. Callers of this
            // method cannot tell an error apart from an account with no activity.
            _logger.LogError(ex, "Error getting SimpleFin transactions for account {AccountId}", accountId);
            return Array.Empty<ExternalTransaction>();
        }
    }

    /// <summary>
    /// Gets all transactions across all accounts - uses /accounts?start-date&amp;end-date
    /// </summary>
    public async Task<IEnumerable<ExternalTransaction>> GetAllTransactionsAsync(
        string accessUrl,
        DateTime? since = null,
        CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            // With no since value the window is the last 90 days, so the two Unix timestamps
            // differ by about 7,776,000 seconds (90 × 86,400). A since value of Unspecified or
            // Local kind is read as local time by the DateTimeOffset constructor.
            var start = since ?? DateTime.UtcNow.AddDays(-90);
            var end = DateTime.UtcNow;

            var startDate = new DateTimeOffset(start).ToUnixTimeSeconds();
            var endDate = new DateTimeOffset(end).ToUnixTimeSeconds();

            // The range travels as whole Unix seconds in the query string, appended after the
            // access URL's path by BuildAuthenticatedRequest.
            var endpoint = $"/accounts?start-date={startDate}&end-date={endDate}";
            var (accountsUrl, authHeader) = BuildAuthenticatedRequest(accessUrl, endpoint);

            _logger.LogDebug("Fetching SimpleFin transactions from {StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd}", start, end);

            using var request = new HttpRequestMessage(HttpMethod.Get, accountsUrl);
            if (authHeader is not null)
            {
                request.Headers.Authorization = authHeader;
            }

            var response = await _httpClient.SendAsync(request, ct);
            var json = await response.Content.ReadAsStringAsync(ct) ?? string.Empty;

            _logger.LogDebug("SimpleFin transactions response status: {Status}, body length: {Length}",
                response.StatusCode, json.Length);

            // Unlike GetAccountsAsync, any failing status here, including 401 and 403, returns an
            // empty list instead of throwing.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("SimpleFin transactions request failed: {Status} - {Body}",
                    response.StatusCode, json[..Math.Min(500, json.Length)]);
                return Array.Empty<ExternalTransaction>();
            }

            var accounts = JsonSerializer.Deserialize<SimpleFinAccountsResponse>(json);

            // Log any errors from the response (SimpleFin may return partial data with errors)
            if (accounts?.Errors is { Count: > 0 })
            {
                foreach (var simpleFinError in accounts.Errors)
                {
                    _logger.LogWarning("[SimpleFIN] Error in transactions response: {Error}", simpleFinError);
                }
                // Also mirror this onto LastConnectionErrors so the whole-sync failure short-circuit in
                // BankConnectionService.ExecuteSyncAsync can trip within this same sync, not just the next one.
                var merged = new HashSet<string>(LastConnectionErrors);
                foreach (var e in accounts.Errors)
                {
                    merged.Add(e);
                }
                LastConnectionErrors = merged.ToList().AsReadOnly();
            }

            // Null accounts yield an empty result, but any errors merged just above are kept.
            if (accounts?.Accounts == null)
            {
                _logger.LogWarning("SimpleFin transactions response has null accounts. Response: {Json}", json[..Math.Min(500, json.Length)]);
                return Array.Empty<ExternalTransaction>();
            }

            var allTransactions = new List<ExternalTransaction>();
            foreach (var account in accounts.Accounts)
            {
                _logger.LogDebug("[SimpleFIN] Account {Id} ({Name}) has {Count} transactions",
                    account.Id, account.Name, account.Transactions?.Count ?? 0);
                // Accounts whose Transactions list is null add nothing. Each transaction is tagged
                // with its owning account's Id, which GetTransactionsAsync filters on.
                if (account.Transactions != null)
                {
                    foreach (var t in account.Transactions)
                    {
                        _logger.LogDebug(
                            "[SimpleFIN RAW TXN] Account={AccountId} Id={TxnId} Posted={Posted} Amount={Amount} Payee={Payee} Desc={Desc} Memo={Memo} Pending={Pending}",
                            account.Id, t.Id, t.Posted, t.Amount,
                            t.Payee ?? "(null)", t.Description ?? "(null)", t.Memo ?? "(null)", t.Pending);
                        allTransactions.Add(MapToExternalTransaction(t, account.Id));
                    }
                }
            }

            _logger.LogInformation("SimpleFin returned {Count} transaction(s) across {AccountCount} accounts", allTransactions.Count, accounts.Accounts.Count);
            return allTransactions;
        }
        catch (TaskCanceledException ex) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            _logger.LogError(ex, "SimpleFin transaction fetch timed out");
            throw new SimpleFinTimeoutException(
                "SimpleFin is taking too long to respond. This can happen when fetching transactions for many accounts. " +
                "Please try again later.",
                ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all SimpleFin transactions");
            // Every other failure, JSON errors included, is wrapped in SimpleFinException with the
            // original kept as the inner exception.
            throw new SimpleFinException($"Failed to fetch transactions from SimpleFin: {ex.Message}", ex);
        }
    }

    #region Private Methods

    /// <summary>
    /// Decodes a SimpleFin setup token.
    /// The token is a Base64-encoded URL containing the claim URL.
    /// Also handles cases where the user pastes the raw URL directly.
    /// </summary>
    private static string DecodeSetupToken(string token)
    {
        // A pasted https URL, in any letter case, is returned unchanged and skips Base64 decoding.
        if (token.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return token;
        }

        // URL-safe characters are mapped back to the standard Base64 alphabet and the missing
        // padding is restored. For example, a 10-character token has length mod 4 of 2 and gets
        // "==" to reach 12. A remainder of 1 is never valid, so FromBase64String throws
        // FormatException.
        var base64 = token.Replace('-', '+').Replace('_', '/');
        var mod4 = base64.Length % 4;
        if (mod4 == 2) base64 += "==";
        else if (mod4 == 3) base64 += "=";

        var bytes = Convert.FromBase64String(base64);
        // Invalid UTF-8 sequences become replacement characters instead of throwing, so the
        // decoded text is checked afterwards by IsValidClaimUrl.
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Validates that a URL looks like a valid SimpleFin claim URL.
    /// </summary>
    private static bool IsValidClaimUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return false;
        // The word "simplefin" may appear anywhere, in the host or the path, and letter case is
        // ignored.
        if (!url.Contains("simplefin", StringComparison.OrdinalIgnoreCase)) return false;
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;
    }

    /// <summary>
    /// Maps SimpleFin account response to application DTO.
    /// Preserves the raw balance (negative for liabilities like credit cards/loans).
    /// The application layer is responsible for normalizing sign conventions per account type.
    /// </summary>
    private static ExternalAccount MapToExternalAccount(SimpleFinAccount account)
    {
        // A missing or unparsable balance becomes 0 instead of failing the mapping. The sign is
        // kept as received.
        var balance = ParseDecimal(account.Balance);
        var accountType = InferAccountType(account.Name);

        DateTime? balanceDate = null;
        // A BalanceDate of 0 or less counts as absent and maps to null.
        if (account.BalanceDate > 0)
        {
            // Gives the UTC clock time as a DateTime whose Kind is Unspecified.
            balanceDate = DateTimeOffset.FromUnixTimeSeconds(account.BalanceDate).DateTime;
        }

        // MaskedNumber comes from the digits inside the account Id, not from an account-number
        // field. InstitutionName is null when the response has no org.
        return new ExternalAccount(
            ExternalId: account.Id,
            Name: account.Name,
            Balance: balance,
            AccountType: accountType,
            MaskedNumber: ExtractMaskedNumber(account.Id),
            Currency: account.Currency,
            InstitutionName: account.Org?.Name,
            BalanceDate: balanceDate
        );
    }

    /// <summary>
    /// Maps SimpleFin transaction to application DTO.
    /// 
    /// SimpleFin documentation (docs/simplefin/simplefin.org/help/protocol/index.html):
    /// - "amount" is "A signed amount, as tendered by your bank" (line 1095)
    /// - Sign convention: negative = outflow, positive = inflow (line 523)
    /// 
    /// Preserves the raw amount sign from SimpleFin — negative for money out, positive
    /// for money in. RenlaRa stores transactions in their native sign per account
    /// type (checking/savings positive=debit; credit/loan negative=charge), so no
    /// per-account sign flip is applied here. Account debit/credit balance semantics
    /// are reconciled separately by IBankingSignNormalizer at sync boundaries.
    /// </summary>
    private static ExternalTransaction MapToExternalTransaction(SimpleFinTransaction txn, string accountId)
    {
        // Keeps the sign as received. Unparsable amounts become 0.
        var amount = ParseDecimal(txn.Amount);
        // Posted is Unix seconds, converted the same way as the balance date. There is no check
        // for zero, so 0 maps to the Unix epoch.
        var date = DateTimeOffset.FromUnixTimeSeconds(txn.Posted).DateTime;
        var description = txn.Description ?? txn.Payee ?? "Unknown";

        // SimpleFin: payee is merchant/payee name, memo is additional info
        var payeeName = !string.IsNullOrWhiteSpace(txn.Payee) ? txn.Payee : null;
        var memo = txn.Description; // SimpleFin calls it "description", we treat it as memo

        return new ExternalTransaction(
            ExternalId: txn.Id,
            Date: date,
            Amount: amount,
            PayeeName: payeeName,
            Category: null, // SimpleFin doesn't provide categorization
            IsPending: txn.Pending,
            MerchantName: null,
            AccountId: accountId,
            Memo: memo
        );
    }

    /// <summary>
    /// Parses a decimal from string.
    /// Handles empty/null values and parse failures gracefully.
    /// </summary>
    private static decimal ParseDecimal(string value)
    {
        // NumberStyles.Number with the invariant culture accepts a leading sign, a period as the
        // decimal point and commas as group separators. So "-1,234.50" parses to -1234.50m, while
        // "1.234,50" fails and returns 0.
        if (string.IsNullOrWhiteSpace(value))
            return 0m;
        if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
            return 0m;
        return result;
    }

    /// <summary>
    /// Infers account type from account name.
    /// SimpleFin doesn't provide explicit account type,
    /// so we use the account name to determine it.
    /// </summary>
    private static string InferAccountType(string name)
    {
        // Matching is on invariant lower case, checked in this order, and the first substring hit
        // wins. "Credit Union Checking" yields Checking, "Rewards Card" yields Credit Card, "Roth
        // IRA" yields Investment, and a name matching nothing yields Unknown.
        var lowerName = name.ToLowerInvariant();

        if (lowerName.Contains("checking"))
            return "Checking";
        if (lowerName.Contains("savings"))
            return "Savings";
        if (lowerName.Contains("credit") || lowerName.Contains("card"))
            return "Credit Card";
        if (lowerName.Contains("money market") || lowerName.Contains("mm"))
            return "Money Market";
        if (lowerName.Contains("brokerage") || lowerName.Contains("investment"))
            return "Investment";
        if (lowerName.Contains("401") || lowerName.Contains("ira") || lowerName.Contains("retirement"))
            return "Investment";
        if (lowerName.Contains("loan") || lowerName.Contains("mortgage"))
            return "Loan";

        return "Unknown";
    }

    /// <summary>
    /// Extracts last 4 digits from an account ID.
    /// Handles various ID formats from SimpleFin.
    /// </summary>
    private static string? ExtractMaskedNumber(string accountId)
    {
        if (string.IsNullOrEmpty(accountId))
            return null;

        // Keep only digits
        var digits = new string(accountId.Where(char.IsDigit).ToArray());
        if (digits.Length >= 4)
            return $"****{digits[^4..]}";

        return null;
    }

    /// <summary>
    /// Splits an access URL into a credential-free request URL and an optional Basic authorization
    /// header. The path ends up as the access URL's path with the endpoint appended: with user info
    /// u:p and path /sf/, the header encodes "u:p" and the request path is /sf/accounts.
    /// </summary>
    private static (string Url, AuthenticationHeaderValue? Header) BuildAuthenticatedRequest(
        string accessUrl,
        string endpoint)
    {
        // Throwing here is caught by the calling method. GetAccountsAsync turns it into an empty
        // list, and GetAllTransactionsAsync into a SimpleFinException.
        if (string.IsNullOrWhiteSpace(accessUrl))
            throw new ArgumentException("Access URL is required", nameof(accessUrl));

        // The trailing slash is removed before parsing so that the endpoint, which begins with
        // "/", joins with a single slash.
        var baseUrl = accessUrl.TrimEnd('/');
        var accessUri = new Uri(baseUrl);
        // UserInfo is the "user:password" part before "@". It is ASCII-encoded and Base64-encoded
        // into the Basic header, and when it is absent no header is sent.
        var userInfo = accessUri.UserInfo;

        AuthenticationHeaderValue? authHeader = null;
        if (!string.IsNullOrEmpty(userInfo))
        {
            var credentialsBytes = Encoding.ASCII.GetBytes(userInfo);
            var credentialsBase64 = Convert.ToBase64String(credentialsBytes);
            authHeader = new AuthenticationHeaderValue("Basic", credentialsBase64);
        }

        // Clearing UserName and Password removes the credentials from the request URL, so they
        // travel only in the header.
        var cleanUri = new UriBuilder(accessUri)
        {
            UserName = string.Empty,
            Password = string.Empty
        };

        // Uri.ToString can add a trailing slash for a root path, so the result is trimmed again
        // before the endpoint is appended.
        var url = cleanUri.Uri.ToString().TrimEnd('/') + endpoint;

        return (url, authHeader);
    }

    #endregion
}
