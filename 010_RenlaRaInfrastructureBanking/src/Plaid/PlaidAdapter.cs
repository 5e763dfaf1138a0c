/*
 * Wraps the Going.Plaid client behind the application's link-flow, bank-connection and
 * investment-data interfaces. The usual path is to create a Link token, exchange the public token
 * that Link returns for an access token, and then pass that access token to the account,
 * transaction and investment reads. One PlaidClient is built from the options in the constructor
 * and shared by every call. Plaid-reported errors and most exceptions are logged and turned into
 * failed results or empty collections rather than thrown; most methods rethrow cancellation.
 * Transaction reads page through results 500 at a time until the reported total is reached.
 */
using Going.Plaid;
using Going.Plaid.Accounts;
using Going.Plaid.Entity;
using Going.Plaid.Institutions;
using Going.Plaid.Investments;
using Going.Plaid.Item;
using Going.Plaid.Link;
using Going.Plaid.Transactions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Banking.Plaid;

/// <summary>
/// One instance serves all three interfaces, so link, connection and investment calls share the
/// same client and options.
/// </summary>
public class PlaidAdapter : ILinkFlowAdapter, IBankConnectionAdapter, IInvestmentDataAdapter
{
    /// <summary>
    /// Built once in the constructor and reused by every method; nothing here rebuilds it.
    /// </summary>
    private readonly PlaidClient _client;
    private readonly PlaidOptions _options;
    private readonly ILogger<PlaidAdapter> _logger;

    /// <summary>
    /// SupportsInvestments is true because this class also implements IInvestmentDataAdapter.
    /// </summary>
    public BankProvider Provider => BankProvider.Plaid;
    public bool SupportsInvestments => true;

    public PlaidAdapter(IOptions<PlaidOptions> options, ILogger<PlaidAdapter> logger)
    {
        // options.Value is read once here, so the client credentials and environment are fixed for
        // the life of this instance.
        _options = options.Value;
        _logger = logger;

        // The environment, client ID, secret and base URL all come from PlaidOptions, so pointing
        // at another Plaid environment is purely configuration.
        _client = new PlaidClient(
            _options.PlaidEnvironment,
            _options.ClientId,
            _options.Secret,
            _options.BaseUrl);
    }

    public async Task<LinkTokenResult> CreateLinkTokenAsync(string userId, CancellationToken ct = default)
    {
        try
        {
            // The token is only checked before the request; the client call below is not given it,
            // so a request already in flight runs to completion.
            ct.ThrowIfCancellationRequested();

            // Transactions and Auth are the products requested for new items; the update-mode
            // method cannot list products, so items keep whatever is set here.
            var request = new LinkTokenCreateRequest
            {
                User = new LinkTokenCreateRequestUser { ClientUserId = userId },
                ClientName = _options.ClientName,
                Products = new List<Products> { Products.Transactions, Products.Auth },
                CountryCodes = _options.GetCountryCodes(),
                Language = _options.GetLanguage()
            };

            var response = await _client.LinkTokenCreateAsync(request);

            // Plaid reports API failures on response.Error rather than by throwing, so each call
            // checks it and falls back to a fixed message when Plaid gives none.
            if (response.Error != null)
            {
                _logger.LogWarning("Plaid LinkTokenCreate failed: {ErrorCode} - {ErrorMessage}",
                    response.Error.ErrorCode, response.Error.ErrorMessage);
                return LinkTokenResult.Failed(response.Error.ErrorMessage ?? "Failed to create link token");
            }

            // A missing LinkToken throws, and the general catch below turns that into a Failed
            // result whose message ends with "LinkToken was null".
            return LinkTokenResult.Succeeded(
                response.LinkToken ?? throw new InvalidOperationException("LinkToken was null"),
                response.Expiration.DateTime);
        }
        catch (OperationCanceledException)
        {
            // Rethrown so cancellation is not swallowed by the general catch below and reported as
            // an ordinary failure.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating Plaid link token");
            return LinkTokenResult.Failed($"Error creating link token: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds a Link token for an item that already exists, identified by its access token, so the
    /// user can re-authenticate it through Link.
    /// </summary>
    public async Task<LinkTokenResult> CreateLinkTokenForUpdateAsync(string existingAccessToken, string userId, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new LinkTokenCreateRequest
            {
                User = new LinkTokenCreateRequestUser { ClientUserId = userId },
                ClientName = _options.ClientName,
                // In update mode we can't specify 'products' - it must match the item's original products
                CountryCodes = _options.GetCountryCodes(),
                Language = _options.GetLanguage()
            };

            // Set access_token in base class for update mode
            ((RequestBase)request).AccessToken = existingAccessToken;

            var response = await _client.LinkTokenCreateAsync(request);

            if (response.Error != null)
            {
                _logger.LogWarning("Plaid LinkTokenCreate (update mode) failed: {ErrorCode} - {ErrorMessage}",
                    response.Error.ErrorCode, response.Error.ErrorMessage);
                return LinkTokenResult.Failed(response.Error.ErrorMessage ?? "Failed to create link token for update");
            }

            return LinkTokenResult.Succeeded(
                response.LinkToken ?? throw new InvalidOperationException("LinkToken was null"),
                response.Expiration.DateTime);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating Plaid link token for update mode");
            return LinkTokenResult.Failed($"Error creating link token: {ex.Message}");
        }
    }

    /// <summary>
    /// Trades the short-lived public token from a completed Link session for the long-lived access
    /// token and item ID, which the caller must keep for all later calls.
    /// </summary>
    public async Task<TokenExchangeResult> ExchangePublicTokenAsync(string publicToken, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new ItemPublicTokenExchangeRequest
            {
                PublicToken = publicToken
            };

            var response = await _client.ItemPublicTokenExchangeAsync(request);

            if (response.Error != null)
            {
                _logger.LogWarning("Plaid token exchange failed: {ErrorCode} - {ErrorMessage}",
                    response.Error.ErrorCode, response.Error.ErrorMessage);
                return TokenExchangeResult.Failed(response.Error.ErrorMessage ?? "Failed to exchange token");
            }

            // Unlike the link-token methods, null AccessToken or ItemId values are passed through
            // unchecked.
            return TokenExchangeResult.Succeeded(
                response.AccessToken,
                response.ItemId);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error exchanging Plaid public token");
            return TokenExchangeResult.Failed($"Error exchanging token: {ex.Message}");
        }
    }

    /// <summary>
    /// Uses an accounts fetch as a probe: any Plaid error or exception yields false.
    /// </summary>
    public async Task<bool> TestConnectionAsync(string accessToken, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new AccountsGetRequest
            {
                AccessToken = accessToken
            };

            var response = await _client.AccountsGetAsync(request);
            return response.Error == null;
        }
        catch
        {
            // The bare catch also absorbs OperationCanceledException, so a cancelled check returns
            // false instead of throwing.
            return false;
        }
    }

    /// <summary>
    /// Returns an empty sequence both on failure and when the item has no accounts; callers cannot
    /// tell these apart from the result alone.
    /// </summary>
    public async Task<IEnumerable<ExternalAccount>> GetAccountsAsync(string accessToken, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new AccountsGetRequest
            {
                AccessToken = accessToken
            };

            var response = await _client.AccountsGetAsync(request);

            if (response.Error != null)
            {
                _logger.LogWarning("Plaid AccountsGet failed: {ErrorCode} - {ErrorMessage}",
                    response.Error.ErrorCode, response.Error.ErrorMessage);
                return Array.Empty<ExternalAccount>();
            }

            // Get institution name
            string? institutionName = null;
            // The institution name costs a second API call; if that lookup fails, accounts are
            // still returned with a null InstitutionName.
            if (response.Item?.InstitutionId != null)
            {
                institutionName = await GetInstitutionNameAsync(response.Item.InstitutionId, ct);
            }

            // The Select is not materialized, so mapping runs when the caller enumerates. Balance
            // prefers Current, then Available, then 0: Current null with Available 120.50 gives
            // 120.50. Missing currency defaults to USD.
            return response.Accounts.Select(a => new ExternalAccount(
                ExternalId: a.AccountId,
                Name: a.Name,
                Balance: a.Balances.Current ?? a.Balances.Available ?? 0,
                AccountType: MapAccountType(a.Type, a.Subtype),
                MaskedNumber: a.Mask,
                Currency: a.Balances.IsoCurrencyCode ?? "USD",
                InstitutionName: institutionName));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Plaid accounts");
            return Array.Empty<ExternalAccount>();
        }
    }

    /// <summary>
    /// Fetches every transaction for the item and filters by account afterwards, so the cost is the
    /// same as fetching all accounts.
    /// </summary>
    public async Task<IEnumerable<ExternalTransaction>> GetTransactionsAsync(
        string accessToken,
        string accountId,
        DateTime? since = null,
        CancellationToken ct = default)
    {
        // Failures inside the fetch surface here as an empty sequence, not as an exception.
        var allTransactions = await GetAllTransactionsAsync(accessToken, since, ct);
        return allTransactions.Where(t => t.AccountId == accountId);
    }

    public async Task<IEnumerable<ExternalTransaction>> GetAllTransactionsAsync(
        string accessToken,
        DateTime? since = null,
        CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            // With no since value the window starts 30 days before the local current time; both
            // ends are cut to dates, so the time of day is dropped.
            var startDate = DateOnly.FromDateTime(since ?? DateTime.Now.AddDays(-30));
            var endDate = DateOnly.FromDateTime(DateTime.Now);

            var request = new TransactionsGetRequest
            {
                AccessToken = accessToken,
                StartDate = startDate,
                EndDate = endDate
            };

            var transactions = new List<ExternalTransaction>();
            int offset = 0;
            // Assigned only after a successful page; an error page breaks out before the loop
            // condition reads it.
            int totalTransactions;

            do
            {
                ct.ThrowIfCancellationRequested();

                // Only the offset changes between pages, while the same request object is reused.
                // With 1,200 total transactions the offsets are 0, 500 and 1,000, and after the
                // third page the offset reaches 1,200 and the loop ends.
                request.Options = new TransactionsGetRequestOptions
                {
                    Offset = offset,
                    Count = 500
                };

                var response = await _client.TransactionsGetAsync(request);

                if (response.Error != null)
                {
                    _logger.LogWarning("Plaid TransactionsGet failed: {ErrorCode} - {ErrorMessage}",
                        response.Error.ErrorCode, response.Error.ErrorMessage);
                    // Breaking keeps the pages already collected, so an error midway returns a
                    // partial list rather than an empty one.
                    break;
                }

                totalTransactions = response.TotalTransactions;

                foreach (var txn in response.Transactions)
                {
                    // A missing ID gets a fresh random GUID, so that transaction gets a different
                    // ID on every fetch. A missing date becomes today. The amount is negated, so a
                    // Plaid amount of 25.00 becomes -25.00. The payee falls back from merchant
                    // name to name to "Unknown".
                    transactions.Add(new ExternalTransaction(
                        ExternalId: txn.TransactionId ?? Guid.NewGuid().ToString(),
                        Date: txn.Date?.ToDateTime(TimeOnly.MinValue) ?? DateTime.Today,
                        Amount: -(txn.Amount ?? 0m), // Plaid uses positive for debits
                        PayeeName: txn.MerchantName ?? txn.Name ?? "Unknown",
                        MerchantName: txn.MerchantName,
                        Category: txn.PersonalFinanceCategory?.Primary,
                        IsPending: txn.Pending ?? false,
                        CheckNumber: txn.CheckNumber,
                        AccountId: txn.AccountId));
                }

                // Advances by the number of rows actually returned, not by the requested page
                // size.
                offset += response.Transactions.Count;
            }
            while (offset < totalTransactions);

            return transactions;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Plaid transactions");
            return Array.Empty<ExternalTransaction>();
        }
    }

    /// <summary>
    /// Returns a holdings snapshot with its securities and investment accounts; the transaction
    /// list in the result is always empty here.
    /// </summary>
    public async Task<InvestmentSyncResult> GetInvestmentHoldingsAsync(string accessToken, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new InvestmentsHoldingsGetRequest
            {
                AccessToken = accessToken
            };

            var response = await _client.InvestmentsHoldingsGetAsync(request);

            if (response.Error != null)
            {
                _logger.LogWarning("Plaid InvestmentsHoldingsGet failed: {ErrorCode} - {ErrorMessage}",
                    response.Error.ErrorCode, response.Error.ErrorMessage);
                return InvestmentSyncResult.Empty;
            }

            // Missing IDs become empty strings and a missing close price becomes 0, so consumers
            // cannot tell an unpriced security from one priced at zero.
            var securities = (response.Securities ?? Array.Empty<Going.Plaid.Entity.Security>()).Select(s => new ExternalSecurity(
                ExternalId: s.SecurityId ?? "",
                Name: s.Name ?? "Unknown Security",
                Ticker: s.TickerSymbol,
                ISIN: s.Isin,
                CUSIP: s.Cusip,
                SEDOL: s.Sedol,
                SecurityType: s.Type?.ToString() ?? "other",
                ClosePrice: s.ClosePrice ?? 0m,
                ClosePriceDate: s.ClosePriceAsOf?.ToDateTime(TimeOnly.MinValue),
                CurrencyCode: s.IsoCurrencyCode ?? "USD")).ToList();

            // Holdings refer to securities and accounts only by their external IDs, so callers
            // join them against the securities and accounts lists. A missing cost basis becomes 0.
            var holdings = (response.Holdings ?? Array.Empty<Going.Plaid.Entity.Holding>()).Select(h => new ExternalHolding(
                AccountExternalId: h.AccountId ?? "",
                SecurityExternalId: h.SecurityId ?? "",
                Quantity: h.Quantity,
                CostBasis: h.CostBasis ?? 0m,
                InstitutionPrice: h.InstitutionPrice,
                InstitutionValue: h.InstitutionValue,
                VestedQuantity: h.VestedQuantity != null ? h.VestedQuantity : null,
                VestedValue: h.VestedValue != null ? h.VestedValue : null,
                CurrencyCode: h.IsoCurrencyCode ?? "USD")).ToList();

            // Mapped the same way as GetAccountsAsync, except that no institution lookup is made
            // and InstitutionName is left at its default.
            var accounts = (response.Accounts ?? Array.Empty<Going.Plaid.Entity.InvestmentAccount>()).Select(a => new ExternalAccount(
                ExternalId: a.AccountId,
                Name: a.Name,
                Balance: a.Balances.Current ?? a.Balances.Available ?? 0,
                AccountType: MapAccountType(a.Type, a.Subtype),
                MaskedNumber: a.Mask,
                Currency: a.Balances.IsoCurrencyCode ?? "USD")).ToList();

            _logger.LogInformation(
                "Retrieved {SecurityCount} securities and {HoldingCount} holdings from Plaid",
                securities.Count, holdings.Count);

            // Investment transactions come only from GetInvestmentTransactionsAsync;
            // GetFullInvestmentDataAsync combines the two.
            return new InvestmentSyncResult(securities, holdings, Array.Empty<ExternalInvestmentTransaction>(), accounts);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Plaid investment holdings");
            return InvestmentSyncResult.Empty;
        }
    }

    /// <summary>
    /// Pages through investment transactions for the given date range, building a new request for
    /// each page of 500.
    /// </summary>
    public async Task<IReadOnlyList<ExternalInvestmentTransaction>> GetInvestmentTransactionsAsync(
        string accessToken,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var transactions = new List<ExternalInvestmentTransaction>();
            int offset = 0;
            int totalTransactions;

            do
            {
                ct.ThrowIfCancellationRequested();

                var request = new InvestmentsTransactionsGetRequest
                {
                    AccessToken = accessToken,
                    StartDate = startDate,
                    EndDate = endDate,
                    Options = new InvestmentsTransactionsGetRequestOptions
                    {
                        Offset = offset,
                        Count = 500
                    }
                };

                var response = await _client.InvestmentsTransactionsGetAsync(request);

                if (response.Error != null)
                {
                    _logger.LogWarning("Plaid InvestmentsTransactionsGet failed: {ErrorCode} - {ErrorMessage}",
                        response.Error.ErrorCode, response.Error.ErrorMessage);
                    break;
                }

                totalTransactions = response.TotalInvestmentTransactions;

                // A null transaction list on a page is treated as empty.
                foreach (var txn in response.InvestmentTransactions ?? Array.Empty<Going.Plaid.Entity.InvestmentTransaction>())
                {
                    // Type and Subtype come from the enum's string form. A missing name becomes
                    // "Investment Transaction" and a missing currency becomes USD.
                    transactions.Add(new ExternalInvestmentTransaction(
                        ExternalId: txn.InvestmentTransactionId ?? Guid.NewGuid().ToString(),
                        AccountExternalId: txn.AccountId ?? "",
                        SecurityExternalId: txn.SecurityId,
                        Date: txn.Date,
                        Name: txn.Name ?? "Investment Transaction",
                        Type: txn.Type.ToString() ?? "",
                        Subtype: txn.Subtype.ToString() ?? "",
                        Quantity: txn.Quantity,
                        Price: txn.Price,
                        Amount: txn.Amount,
                        Fees: txn.Fees != null ? txn.Fees : null,
                        CurrencyCode: txn.IsoCurrencyCode ?? "USD"));
                }

                // Counts only the rows this page returned; a null list adds nothing.
                offset += response.InvestmentTransactions?.Count ?? 0;
            }
            while (offset < totalTransactions);

            // The count logged here includes any rows gathered before an error page ended the
            // loop.
            _logger.LogInformation("Retrieved {TransactionCount} investment transactions from Plaid", transactions.Count);

            return transactions;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Plaid investment transactions");
            return Array.Empty<ExternalInvestmentTransaction>();
        }
    }

    /// <summary>
    /// Runs the holdings and transaction reads one after the other. Each handles its own failures,
    /// so a failed holdings call still yields fetched transactions alongside empty securities,
    /// holdings and accounts. The catch here mainly sees cancellation.
    /// </summary>
    public async Task<InvestmentSyncResult> GetFullInvestmentDataAsync(
        string accessToken,
        DateOnly transactionStartDate,
        DateOnly transactionEndDate,
        CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            // Get holdings
            var holdingsResult = await GetInvestmentHoldingsAsync(accessToken, ct);

            // Get transactions
            var transactions = await GetInvestmentTransactionsAsync(accessToken, transactionStartDate, transactionEndDate, ct);

            return new InvestmentSyncResult(
                holdingsResult.Securities,
                holdingsResult.Holdings,
                transactions,
                holdingsResult.Accounts);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting full Plaid investment data");
            return InvestmentSyncResult.Empty;
        }
    }

    /// <summary>
    /// Returns null on any failure, including cancellation, because the bare catch absorbs
    /// everything.
    /// </summary>
    private async Task<string?> GetInstitutionNameAsync(string institutionId, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = new InstitutionsGetByIdRequest
            {
                InstitutionId = institutionId,
                CountryCodes = _options.GetCountryCodes()
            };

            var response = await _client.InstitutionsGetByIdAsync(request);
            return response.Institution?.Name;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Turns Plaid's type and subtype into display labels. Depository plus Savings gives "Savings",
    /// and Loan with an unlisted subtype gives "Loan". An unlisted depository subtype or an
    /// unlisted type falls back to the type's enum name, and a null type gives "Unknown".
    /// </summary>
    private static string MapAccountType(AccountType? type, AccountSubtype? subtype)
    {
        return type switch
        {
            AccountType.Depository => subtype switch
            {
                AccountSubtype.Checking => "Checking",
                AccountSubtype.Savings => "Savings",
                AccountSubtype.MoneyMarket => "Money Market",
                AccountSubtype.Cd => "CD",
                _ => type.ToString() ?? "Unknown"
            },
            AccountType.Credit => "Credit Card",
            AccountType.Loan => subtype switch
            {
                AccountSubtype.Mortgage => "Mortgage",
                AccountSubtype.Auto => "Auto Loan",
                AccountSubtype.Student => "Student Loan",
                _ => "Loan"
            },
            AccountType.Investment => subtype switch
            {
                AccountSubtype._401k => "401(k)",
                AccountSubtype.Ira => "IRA",
                AccountSubtype.Brokerage => "Brokerage",
                _ => "Investment"
            },
            _ => type?.ToString() ?? "Unknown"
        };
    }
}
