/*
 * Imports investment data for one active bank connection: it decrypts the stored access token,
 * asks the provider adapter for securities, holdings and transactions over a date range, and
 * writes them inside one transaction. Securities are resolved or created first and gathered into a
 * map from external to internal ID, which the holding and transaction steps use to link their
 * rows; both turn external account IDs into internal accounts through the connection's linked
 * accounts. Holdings replace stored ones per account, and transactions are appended only when
 * their import ID is new. Success, or an exception thrown during the sync, is recorded on the
 * connection.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.SyncInvestments;

public class SyncInvestmentsCommandHandler : IRequestHandler<SyncInvestmentsCommand, SyncInvestmentsResult>
{
    private readonly IBankConnectionRepository _connectionRepository;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentTransactionRepository _investmentTransactionRepository;
    private readonly IBankConnectionFactory _bankConnectionFactory;
    /// <summary>
    /// Turns the stored encrypted access token back into the token the adapter needs; an empty
    /// result is treated as a decryption failure.
    /// </summary>
    private readonly ITokenEncryptionService _tokenEncryption;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<SyncInvestmentsCommandHandler> _logger;

    public SyncInvestmentsCommandHandler(
        IBankConnectionRepository connectionRepository,
        ILinkedBankAccountRepository linkedAccountRepository,
        ISecurityRepository securityRepository,
        IHoldingRepository holdingRepository,
        IInvestmentTransactionRepository investmentTransactionRepository,
        IBankConnectionFactory bankConnectionFactory,
        ITokenEncryptionService tokenEncryption,
        IUnitOfWork unitOfWork,
        ILogger<SyncInvestmentsCommandHandler> logger)
    {
        _connectionRepository = connectionRepository;
        _linkedAccountRepository = linkedAccountRepository;
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
        _investmentTransactionRepository = investmentTransactionRepository;
        _bankConnectionFactory = bankConnectionFactory;
        _tokenEncryption = tokenEncryption;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<SyncInvestmentsResult> Handle(SyncInvestmentsCommand request, CancellationToken cancellationToken)
    {
        var connectionId = new BankConnectionId(request.ConnectionId);
        var connection = await _connectionRepository.GetWithLinkedAccountsAsync(connectionId, cancellationToken);

        // The not-found and not-active checks return a failed result without recording anything on
        // the connection, since they run before the try block.
        if (connection is null)
        {
            return SyncInvestmentsResult.Failed("Bank connection not found.");
        }

        if (connection.Status != BankConnectionStatus.Active)
        {
            return SyncInvestmentsResult.Failed($"Bank connection is not active. Status: {connection.Status}");
        }

        try
        {
            var accessToken = _tokenEncryption.Decrypt(connection.AccessTokenEncrypted);
            if (string.IsNullOrEmpty(accessToken))
            {
                return SyncInvestmentsResult.Failed("Failed to decrypt access token.");
            }

            var adapter = _bankConnectionFactory.GetAdapter(connection.Provider);
            // The adapter must both implement the investment interface and report support; failing
            // either check gives the same failed result.
            if (adapter is not IInvestmentDataAdapter investmentAdapter || !investmentAdapter.SupportsInvestments)
            {
                return SyncInvestmentsResult.Failed("This provider does not support investment data.");
            }

            // Default date range: last 30 days
            var startDate = request.TransactionStartDate ?? DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-30));
            // Both ends default independently from the current UTC date, so a request that sets
            // only an end date still starts 30 days before today, not 30 days before that end
            // date.
            var endDate = request.TransactionEndDate ?? DateOnly.FromDateTime(DateTime.UtcNow);

            _logger.LogInformation(
                "Syncing investments for connection {ConnectionId} from {StartDate} to {EndDate}",
                request.ConnectionId, startDate, endDate);

            // Fetch investment data from provider
            var investmentData = await investmentAdapter.GetFullInvestmentDataAsync(
                accessToken, startDate, endDate, cancellationToken);

            // An empty response returns success with zero counts, before any transaction is begun
            // and without recording a successful sync on the connection.
            if (investmentData.Securities.Count == 0 && investmentData.Holdings.Count == 0 && investmentData.Transactions.Count == 0)
            {
                return SyncInvestmentsResult.Ok(0, 0, 0, 0);
            }

            // The holdings delete below runs at once, so it shares a transaction with the final
            // save and is rolled back with it on failure.
            await _unitOfWork.BeginTransactionAsync(cancellationToken);

            // Process securities - create or update
            var securityMap = new Dictionary<string, SecurityId>(); // ExternalId -> Internal SecurityId
            // Counts each entry in the provider's security list that resolves, so a repeated
            // external ID is counted each time while keeping one map entry, the last one written.
            var securitiesProcessed = 0;

            foreach (var extSecurity in investmentData.Securities)
            {
                var security = await ResolveOrCreateSecurityAsync(extSecurity, cancellationToken);
                if (security is not null)
                {
                    securityMap[extSecurity.ExternalId] = security.Id;
                    securitiesProcessed++;
                }
            }

            // Process holdings - upsert by account
            var holdingsProcessed = 0;
            // Tracks which external accounts have already had their stored holdings cleared, so
            // the delete runs once per account on its first holding and later holdings of that
            // account are added alongside.
            var processedAccounts = new HashSet<string>();

            foreach (var extHolding in investmentData.Holdings)
            {
                // Delete existing holdings for this account before adding new ones
                if (!processedAccounts.Contains(extHolding.AccountExternalId))
                {
                    // The delete takes the external account ID directly, before that ID is mapped
                    // to an internal account.
                    await _holdingRepository.DeleteByPlaidAccountIdAsync(extHolding.AccountExternalId, cancellationToken);
                    processedAccounts.Add(extHolding.AccountExternalId);
                }

                // A holding without an internal account or without a mapped security is logged and
                // skipped, and is not counted in holdingsProcessed.
                var accountId = await FindInternalAccountIdAsync(connectionId, extHolding.AccountExternalId, cancellationToken);
                if (accountId is null)
                {
                    _logger.LogWarning("No internal account mapping for external account {ExternalAccountId}", extHolding.AccountExternalId);
                    continue;
                }

                if (!securityMap.TryGetValue(extHolding.SecurityExternalId, out var securityId))
                {
                    _logger.LogWarning("Security not found for external ID {SecurityExternalId}", extHolding.SecurityExternalId);
                    continue;
                }

                // Cost basis, institution value and vested value all use the holding's currency
                // code; a missing vested value stays null rather than becoming zero money. The
                // sync time is the current UTC time.
                var holding = Holding.CreateFromPlaid(
                    accountId,
                    securityId,
                    extHolding.Quantity,
                    Money.FromCode(extHolding.CostBasis, extHolding.CurrencyCode),
                    extHolding.InstitutionPrice,
                    Money.FromCode(extHolding.InstitutionValue, extHolding.CurrencyCode),
                    extHolding.AccountExternalId,
                    DateTime.UtcNow,
                    extHolding.VestedQuantity,
                    extHolding.VestedValue.HasValue ? Money.FromCode(extHolding.VestedValue.Value, extHolding.CurrencyCode) : null);

                await _holdingRepository.AddAsync(holding, cancellationToken);
                holdingsProcessed++;
            }

            // Process transactions - skip duplicates
            var transactionsAdded = 0;
            var transactionsSkipped = 0;

            foreach (var extTransaction in investmentData.Transactions)
            {
                // Check for duplicate by external ID
                if (await _investmentTransactionRepository.ExistsByImportIdAsync(extTransaction.ExternalId, cancellationToken))
                {
                    // Only this duplicate case counts as skipped; transactions dropped below for a
                    // missing account mapping are in neither count.
                    transactionsSkipped++;
                    continue;
                }

                var accountId = await FindInternalAccountIdAsync(connectionId, extTransaction.AccountExternalId, cancellationToken);
                if (accountId is null)
                {
                    _logger.LogWarning("No internal account mapping for transaction account {ExternalAccountId}", extTransaction.AccountExternalId);
                    continue;
                }

                // Unlike holdings, a transaction without a security ID, or with one missing from
                // securityMap, is still imported with no security.
                SecurityId? securityId = null;
                if (!string.IsNullOrEmpty(extTransaction.SecurityExternalId) &&
                    securityMap.TryGetValue(extTransaction.SecurityExternalId, out var foundSecurityId))
                {
                    securityId = foundSecurityId;
                }

                var transactionType = MapTransactionType(extTransaction.Type, extTransaction.Subtype);

                var transaction = InvestmentTransaction.CreateFromPlaid(
                    extTransaction.ExternalId,
                    accountId,
                    securityId,
                    extTransaction.Date,
                    extTransaction.Name,
                    transactionType,
                    extTransaction.Quantity,
                    extTransaction.Price,
                    Money.FromCode(extTransaction.Amount, extTransaction.CurrencyCode),
                    extTransaction.Fees.HasValue ? Money.FromCode(extTransaction.Fees.Value, extTransaction.CurrencyCode) : null);

                await _investmentTransactionRepository.AddAsync(transaction, cancellationToken);
                transactionsAdded++;
            }

            // Update connection sync status
            connection.RecordSuccessfulSync(DateTime.UtcNow);
            // The connection is updated before the commit, so its success time is written only if
            // the commit is reached.
            await _connectionRepository.UpdateAsync(connection, cancellationToken);

            await _unitOfWork.CommitTransactionAsync(cancellationToken);

            _logger.LogInformation(
                "Investment sync completed: {Securities} securities, {Holdings} holdings, {Added} transactions added, {Skipped} skipped",
                securitiesProcessed, holdingsProcessed, transactionsAdded, transactionsSkipped);

            return SyncInvestmentsResult.Ok(securitiesProcessed, holdingsProcessed, transactionsAdded, transactionsSkipped);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Investment sync failed for connection {ConnectionId}", request.ConnectionId);

            // Rolls back and drops everything staged before the exception, then saves only the
            // failure on the connection, even when the sync was cancelled.
            await _unitOfWork.RollbackTransactionAsync(CancellationToken.None);
            _unitOfWork.ClearChangeTracker();
            connection.RecordFailedSync(DateTime.UtcNow, ex.Message);
            await _connectionRepository.UpdateAsync(connection, CancellationToken.None);
            await _unitOfWork.SaveChangesAsync(CancellationToken.None);

            // The caller gets a failed result instead of the exception, carrying the same message
            // that was recorded on the connection.
            return SyncInvestmentsResult.Failed($"Sync failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Looks up an existing security by external ID, ticker or ISIN. A found security gets its
    /// price updated only when the close price is positive, dated by the provider's close-price
    /// date or, when that is missing, the current UTC time. Otherwise a new security is created
    /// with the mapped type and whatever price was supplied, including zero.
    /// </summary>
    private async Task<Security?> ResolveOrCreateSecurityAsync(
        ExternalSecurity extSecurity,
        CancellationToken cancellationToken)
    {
        // Try to find existing security by external ID, ticker, or ISIN
        var existing = await _securityRepository.GetByIdentifiersAsync(
            extSecurity.ExternalId,
            extSecurity.Ticker,
            extSecurity.ISIN,
            cancellationToken);

        if (existing is not null)
        {
            // Update price if provided
            if (extSecurity.ClosePrice > 0)
            {
                existing.UpdatePrice(
                    Money.FromCode(extSecurity.ClosePrice, extSecurity.CurrencyCode),
                    extSecurity.ClosePriceDate ?? DateTime.UtcNow);
                await _securityRepository.UpdateAsync(existing, cancellationToken);
            }
            return existing;
        }

        // Create new security
        var securityType = MapSecurityType(extSecurity.SecurityType);

        var security = Security.CreateFromPlaid(
            extSecurity.ExternalId,
            extSecurity.Name,
            extSecurity.Ticker,
            securityType,
            extSecurity.ISIN,
            extSecurity.CUSIP,
            extSecurity.SEDOL,
            extSecurity.ClosePrice,
            extSecurity.CurrencyCode);

        await _securityRepository.AddAsync(security, cancellationToken);

        _logger.LogInformation("Created new security: {Symbol} ({Name})", extSecurity.Ticker ?? "N/A", extSecurity.Name);

        return security;
    }

    /// <summary>
    /// Loads every linked account of the connection on each call and returns the internal account
    /// of the first one whose external ID matches exactly, using ordinal case-sensitive comparison.
    /// No match gives null, which callers treat as a reason to skip the row.
    /// </summary>
    private async Task<AccountId?> FindInternalAccountIdAsync(
        BankConnectionId connectionId,
        string externalAccountId,
        CancellationToken cancellationToken)
    {
        var linkedAccounts = await _linkedAccountRepository.GetByConnectionAsync(connectionId, cancellationToken);
        var linked = linkedAccounts.FirstOrDefault(la => la.ExternalAccountId == externalAccountId);
        return linked?.InternalAccountId;
    }

    /// <summary>
    /// Matches the provider's type text case-insensitively by lowercasing with the invariant
    /// culture. For example, 'Mutual Fund' becomes 'mutual fund' and maps to MutualFund, while any
    /// unlisted text such as 'warrant' falls to Other.
    /// </summary>
    private static SecurityType MapSecurityType(string plaidType)
    {
        return plaidType.ToLowerInvariant() switch
        {
            "equity" or "stock" => SecurityType.Equity,
            "mutual fund" or "mutualfund" => SecurityType.MutualFund,
            "etf" => SecurityType.Etf,
            "fixedincome" or "fixed income" or "bond" => SecurityType.FixedIncome,
            "cash" => SecurityType.Cash,
            "derivative" => SecurityType.Derivative,
            "option" => SecurityType.Option,
            "crypto" or "cryptocurrency" => SecurityType.Crypto,
            _ => SecurityType.Other
        };
    }

    /// <summary>
    /// Arms are tried in order, so the guarded 'cash' arms apply only when the subtype is dividend,
    /// interest, contribution, distribution or tax. For example, type 'Cash' with subtype
    /// 'Dividend' maps to Dividend, while 'cash' with a null subtype or with 'fee' matches no arm
    /// and becomes Other; a plain 'fee' type maps to Fee.
    /// </summary>
    private static InvestmentTransactionType MapTransactionType(string type, string? subtype)
    {
        // Plaid type/subtype mapping
        var normalizedType = type.ToLowerInvariant();
        var normalizedSubtype = subtype?.ToLowerInvariant();

        return normalizedType switch
        {
            "buy" => InvestmentTransactionType.Buy,
            "sell" => InvestmentTransactionType.Sell,
            "cash" when normalizedSubtype == "dividend" => InvestmentTransactionType.Dividend,
            "dividend" => InvestmentTransactionType.Dividend,
            "cash" when normalizedSubtype == "interest" => InvestmentTransactionType.Interest,
            "interest" => InvestmentTransactionType.Interest,
            "transfer" => InvestmentTransactionType.Transfer,
            "cash" when normalizedSubtype == "contribution" => InvestmentTransactionType.Contribution,
            "contribution" => InvestmentTransactionType.Contribution,
            "cash" when normalizedSubtype == "distribution" => InvestmentTransactionType.Distribution,
            "distribution" => InvestmentTransactionType.Distribution,
            "fee" => InvestmentTransactionType.Fee,
            "cash" when normalizedSubtype == "tax" => InvestmentTransactionType.Tax,
            "tax" => InvestmentTransactionType.Tax,
            _ => InvestmentTransactionType.Other
        };
    }
}
