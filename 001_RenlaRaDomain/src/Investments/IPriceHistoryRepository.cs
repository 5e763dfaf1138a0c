using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Repository interface for price history entities.
/// </summary>
public interface IPriceHistoryRepository
{
    /// <summary>
    /// Adds a price history entry.
    /// </summary>
    Task AddAsync(PriceHistory priceHistory, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds multiple price history entries.
    /// </summary>
    Task AddRangeAsync(IEnumerable<PriceHistory> priceHistories, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets price history for a security within a date range.
    /// </summary>
    Task<IReadOnlyList<PriceHistory>> GetBySecurityAsync(
        SecurityId securityId,
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the most recent price for a security.
    /// </summary>
    Task<PriceHistory?> GetLatestAsync(
        SecurityId securityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the price on or closest to a specific date.
    /// </summary>
    Task<PriceHistory?> GetPriceOnDateAsync(
        SecurityId securityId,
        DateTime date,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets price history for multiple securities by batch.
    /// </summary>
    Task<IReadOnlyDictionary<SecurityId, IReadOnlyList<PriceHistory>>> GetBySecuritiesAsync(
        IEnumerable<SecurityId> securityIds,
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes price history entries older than a specified date.
    /// </summary>
    Task<int> PruneHistoryAsync(
        SecurityId securityId,
        DateTime keepSince,
        CancellationToken cancellationToken = default);
}
