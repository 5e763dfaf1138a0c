using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Repository interface for investment transactions.
/// </summary>
public interface IInvestmentTransactionRepository : IRepository<InvestmentTransaction, InvestmentTransactionId>
{
    /// <summary>
    /// Gets all transactions for an account.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for an account within a date range.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAndDateRangeAsync(
        AccountId accountId,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for a specific security.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetBySecurityAsync(
        SecurityId securityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a transaction with the given import ID exists.
    /// </summary>
    Task<bool> ExistsByImportIdAsync(
        string importId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a transaction by its import ID.
    /// </summary>
    Task<InvestmentTransaction?> GetByImportIdAsync(
        string importId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets recent transactions for an account.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetRecentAsync(
        AccountId accountId,
        int count = 50,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions with security details (for dividend/trade UI).
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetWithSecuritiesAsync(
        AccountId? accountId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions by type.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetByTypeAsync(
        InvestmentTransactionType type,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets dividend transactions in a date range.
    /// </summary>
    Task<IReadOnlyList<InvestmentTransaction>> GetDividendsAsync(
        DateOnly startDate,
        DateOnly endDate,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets total dividends received.
    /// </summary>
    Task<decimal> GetTotalDividendsAsync(
        DateOnly startDate,
        DateOnly endDate,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default);
}
