/*
 * Repository for MarketplaceProductCost rows, reached through the context's generic Set, where the
 * SKU and platform pair picks a record. Every list it returns is sorted by Sku. Adds and updates
 * are only staged in the context until it saves, and this repository has no delete.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class MarketplaceProductCostRepository : IMarketplaceProductCostRepository
{
    private readonly RenlaRaDbContext _context;

    public MarketplaceProductCostRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<MarketplaceProductCost?> GetBySkuAndPlatformAsync(string sku, MarketplacePlatform platform, CancellationToken ct = default)
    {
        // Gives null when nothing matches. With no ordering, if several rows share the SKU and
        // platform, which one comes back is not fixed.
        return await _context.Set<MarketplaceProductCost>()
            .FirstOrDefaultAsync(p => p.Sku == sku && p.Platform == platform, ct);
    }

    public async Task<IReadOnlyList<MarketplaceProductCost>> GetAllAsync(CancellationToken ct = default)
    {
        // The materialized list satisfies the read-only list return type.
        return await _context.Set<MarketplaceProductCost>()
            .OrderBy(p => p.Sku)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<MarketplaceProductCost>> GetByPlatformAsync(MarketplacePlatform platform, CancellationToken ct = default)
    {
        return await _context.Set<MarketplaceProductCost>()
            .Where(p => p.Platform == platform)
            .OrderBy(p => p.Sku)
            .ToListAsync(ct);
    }

    public async Task AddAsync(MarketplaceProductCost productCost, CancellationToken ct = default)
    {
        // Only marks the cost as Added; it is written when the context saves.
        await _context.Set<MarketplaceProductCost>().AddAsync(productCost, ct);
    }

    public Task UpdateAsync(MarketplaceProductCost productCost, CancellationToken ct = default)
    {
        // Marks the cost as Modified for the next save; the token is ignored.
        _context.Set<MarketplaceProductCost>().Update(productCost);
        return Task.CompletedTask;
    }
}
