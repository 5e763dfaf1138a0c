using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Investments.Services;

/// <summary>
/// Selects the data source for fetching historical cryptocurrency prices.
/// Useful for trying alternatives when the default source returns no data.
/// </summary>
public enum CryptoHistoricalProvider
{
    /// <summary>Binance.</summary>
    Binance = 0,

    /// <summary>CryptoCompare.</summary>
    CryptoCompare = 1
}

/// <summary>
/// Service for managing investment account balances.
/// Provides calculation and recalculation of cash balance based on transactions.
/// </summary>
public interface IInvestmentBalanceService
{
    /// <summary>
    /// Calculates the expected cash balance from transactions.
    /// Balance = sum of (Deposits + Sells + Dividends + InterestIncome) - sum of (Withdrawals + Buys + Fees)
    /// </summary>
    /// <param name="accountId">The investment account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The calculated balance based on transactions.</returns>
    Task<decimal> CalculateBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalculates and saves the cash balance based on transactions.
    /// Use this to fix discrepancies between stored balance and actual transaction totals.
    /// Note: This only recalculates CASH balance, not market value.
    /// </summary>
    /// <param name="accountId">The investment account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The new calculated balance.</returns>
    /// <exception cref="InvalidOperationException">Thrown when account is not an investment account.</exception>
    Task<decimal> RecalculateAndSaveBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalculates balances for all investment accounts.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Number of accounts updated.</returns>
    Task<int> RecalculateAllBalancesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total cost basis of all holdings in an investment account.
    /// </summary>
    /// <param name="accountId">The investment account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Sum of all holding cost bases.</returns>
    Task<decimal> GetTotalCostBasisAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total market value of all holdings in an investment account.
    /// Only counts holdings that have been priced.
    /// </summary>
    /// <param name="accountId">The investment account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Sum of all holding market values.</returns>
    Task<decimal> GetTotalMarketValueAsync(AccountId accountId, CancellationToken cancellationToken = default);
}
