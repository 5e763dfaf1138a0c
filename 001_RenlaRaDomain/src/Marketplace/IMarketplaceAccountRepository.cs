/*
 * Extends the generic repository with marketplace account lookups by platform, and a listing of
 * the active accounts.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

public interface IMarketplaceAccountRepository : IRepository<MarketplaceAccount, MarketplaceAccountId>
{
    Task<IEnumerable<MarketplaceAccount>> GetByPlatformAsync(
        MarketplacePlatform platform,
        CancellationToken ct = default);

    Task<IEnumerable<MarketplaceAccount>> GetActiveAsync(
        CancellationToken ct = default);
}
