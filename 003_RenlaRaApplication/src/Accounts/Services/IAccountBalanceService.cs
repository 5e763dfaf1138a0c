using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Services;

/// <summary>
/// Service for calculating account balances from transaction data.
/// </summary>
public interface IAccountBalanceService
{
    /// <summary>
    /// Calculates the balance for a single account based on its transactions.
    /// </summary>
    Task<decimal> CalculateBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalculates and saves the balance for a single account.
    /// </summary>
    Task<decimal> RecalculateAndSaveBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalculates balances for all accounts.
    /// </summary>
    Task<int> RecalculateAllBalancesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an account with its calculated balance WITHOUT saving.
    /// </summary>
    Task<AccountBalanceResult?> GetAccountWithCalculatedBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default);

    // ==================== As-Of-Date Methods (for historical queries) ====================

    /// <summary>
    /// Calculates the balance for an account as it was on a specific date.
    /// </summary>
    Task<decimal> CalculateBalanceAsOfDateAsync(AccountId accountId, DateOnly asOfDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Calculates balances for ALL accounts as they were on a specific date.
    /// Useful for year-end balance sheets and historical reports.
    /// </summary>
    /// <param name="asOfDate">The date to calculate balances as of (inclusive).</param>
    /// <returns>Dictionary mapping account ID (as Guid) to balance result.</returns>
    Task<IReadOnlyDictionary<Guid, AccountBalanceAsOfDateResult>> CalculateAllBalancesAsOfDateAsync(DateOnly asOfDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Calculates balances for ALL accounts.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, decimal>> CalculateAllBalancesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Calculates reconciled balances for ALL accounts.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, decimal>> CalculateAllReconciledBalancesAsync(CancellationToken cancellationToken = default);
}
