using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Repository interface for managing holdings within securities accounts.
/// A holding represents a user's position in a specific security within a specific account.
/// </summary>
public interface IHoldingRepository : IRepository<Holding, HoldingId>
{
    /// <summary>
    /// Gets a holding by account and security combination.
    /// </summary>
    /// <param name="accountId">The account ID</param>
    /// <param name="securityId">The security ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The holding if found; otherwise, null</returns>
    Task<Holding?> GetByAccountAndSecurityAsync(
        AccountId accountId,
        SecurityId securityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all holdings for a specific account.
    /// </summary>
    /// <param name="accountId">The account ID</param>
    /// <param name="includeZeroShares">Whether to include holdings with zero shares</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of holdings in the account</returns>
    Task<IReadOnlyList<Holding>> GetByAccountAsync(
        AccountId accountId,
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all holdings for a specific security across all accounts.
    /// </summary>
    /// <param name="securityId">The security ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of holdings for the security</returns>
    Task<IReadOnlyList<Holding>> GetBySecurityAsync(
        SecurityId securityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all holdings across all accounts.
    /// </summary>
    /// <param name="includeZeroShares">Whether to include holdings with zero shares</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of all holdings</returns>
    Task<IReadOnlyList<Holding>> GetAllAsync(
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all holdings with their associated securities loaded.
    /// </summary>
    /// <param name="accountId">Optional account ID to filter by</param>
    /// <param name="includeZeroShares">Whether to include holdings with zero shares</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of holdings with securities</returns>
    Task<IReadOnlyList<Holding>> GetWithSecuritiesAsync(
        AccountId? accountId = null,
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a holding exists for the given account and security.
    /// </summary>
    /// <param name="accountId">The account ID</param>
    /// <param name="securityId">The security ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True if the holding exists</returns>
    Task<bool> ExistsAsync(
        AccountId accountId,
        SecurityId securityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total portfolio value across all holdings.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Tuple with (TotalValue, CostBasis) - TotalValue may be null if not all holdings have a price</returns>
    Task<(Common.Money? TotalValue, Common.Money CostBasis)> GetTotalPortfolioValueAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets holdings by Plaid account ID.
    /// </summary>
    /// <param name="plaidAccountId">The Plaid account ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of holdings linked to the Plaid account</returns>
    Task<IReadOnlyList<Holding>> GetByPlaidAccountIdAsync(
        string plaidAccountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes all holdings for a specific account.
    /// Used when clearing investment data or before re-syncing from Plaid.
    /// </summary>
    /// <param name="accountId">The account ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Number of holdings deleted</returns>
    Task<int> DeleteByAccountAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes all holdings for a specific Plaid account.
    /// Used during sync to clear old data before adding new.
    /// </summary>
    /// <param name="plaidAccountId">The Plaid account ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Number of holdings deleted</returns>
    Task<int> DeleteByPlaidAccountIdAsync(
        string plaidAccountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets portfolio summary grouped by security type.
    /// </summary>
    /// <param name="accountId">Optional account ID to filter by</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Summary with total value by security type</returns>
    Task<IReadOnlyList<(SecurityType Type, decimal TotalValue, int HoldingCount)>> GetPortfolioSummaryByTypeAsync(
        AccountId? accountId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all unique security IDs that have holdings.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of unique security IDs</returns>
    Task<IReadOnlyList<SecurityId>> GetSecurityIdsWithHoldingsAsync(
        CancellationToken cancellationToken = default);
}
