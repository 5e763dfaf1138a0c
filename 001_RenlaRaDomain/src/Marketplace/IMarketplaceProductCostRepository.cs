/*
 * Declares storage for product costs keyed by SKU and marketplace platform: a lookup by that pair,
 * listing all or by platform, and add and update; no delete is declared.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

public interface IMarketplaceProductCostRepository
{
    Task<MarketplaceProductCost?> GetBySkuAndPlatformAsync(string sku, MarketplacePlatform platform, CancellationToken ct = default);
    Task<IReadOnlyList<MarketplaceProductCost>> GetAllAsync(CancellationToken ct = default);
    Task<IReadOnlyList<MarketplaceProductCost>> GetByPlatformAsync(MarketplacePlatform platform, CancellationToken ct = default);
    Task AddAsync(MarketplaceProductCost productCost, CancellationToken ct = default);
    Task UpdateAsync(MarketplaceProductCost productCost, CancellationToken ct = default);
}
