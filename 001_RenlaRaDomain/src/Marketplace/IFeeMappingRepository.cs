/*
 * Extends the generic repository with fee mapping lookups by marketplace platform, and a
 * priority-ordered listing whose platform filter may be null.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

public interface IFeeMappingRepository : IRepository<FeeMapping, FeeMappingId>
{
    Task<IEnumerable<FeeMapping>> GetByPlatformAsync(MarketplacePlatform platform, CancellationToken ct = default);
    Task<IEnumerable<FeeMapping>> GetOrderedByPriorityAsync(MarketplacePlatform? platform = null, CancellationToken ct = default);
}
