/*
 * Implements IPriceHistoryRepository with no storage. Adds complete at once and range queries
 * return an empty list or an empty dictionary. Latest and on-date lookups return null, and pruning
 * reports zero. With no state between calls, a price added through AddAsync is never returned by
 * GetLatestAsync or GetPriceOnDateAsync.
 */
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullPriceHistoryRepository : IPriceHistoryRepository
{
    public Task AddAsync(PriceHistory priceHistory, CancellationToken cancellationToken = default) => Task.CompletedTask;
    /// <summary>
    /// priceHistories is not enumerated, so no element is read and nothing is kept.
    /// </summary>
    public Task AddRangeAsync(IEnumerable<PriceHistory> priceHistories, CancellationToken cancellationToken = default) => Task.CompletedTask;
    /// <summary>
    /// Empty for every security; the optional startDate and endDate bounds are not read.
    /// </summary>
    public Task<IReadOnlyList<PriceHistory>> GetBySecurityAsync(SecurityId securityId, DateTime? startDate = null, DateTime? endDate = null, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<PriceHistory>>([]);
    public Task<PriceHistory?> GetLatestAsync(SecurityId securityId, CancellationToken cancellationToken = default) => Task.FromResult<PriceHistory?>(null);
    public Task<PriceHistory?> GetPriceOnDateAsync(SecurityId securityId, DateTime date, CancellationToken cancellationToken = default) => Task.FromResult<PriceHistory?>(null);
    /// <summary>
    /// A fresh empty dictionary is returned on each call. It has no entry even for the requested
    /// securityIds, so indexing it by one throws KeyNotFoundException where TryGetValue would
    /// simply miss.
    /// </summary>
    public Task<IReadOnlyDictionary<SecurityId, IReadOnlyList<PriceHistory>>> GetBySecuritiesAsync(IEnumerable<SecurityId> securityIds, DateTime? startDate = null, DateTime? endDate = null, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyDictionary<SecurityId, IReadOnlyList<PriceHistory>>>(new Dictionary<SecurityId, IReadOnlyList<PriceHistory>>());
    /// <summary>
    /// 0 for any keepSince, since there is no history to remove.
    /// </summary>
    public Task<int> PruneHistoryAsync(SecurityId securityId, DateTime keepSince, CancellationToken cancellationToken = default) => Task.FromResult(0);
}
