/*
 * Stores and queries FeeMapping entities through an EF Core DbContext. Reads run against the
 * database straight away. AddAsync, UpdateAsync and DeleteAsync only stage changes in the context,
 * so nothing is written until the caller saves it. Platform-filtered reads also return mappings
 * with no platform, highest Priority first.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class FeeMappingRepository : IFeeMappingRepository
{
    private readonly RenlaRaDbContext _context;

    public FeeMappingRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<FeeMapping?> GetByIdAsync(FeeMappingId id, CancellationToken ct = default)
    {
        return await _context.FeeMappings
            .FirstOrDefaultAsync(f => f.Id == id, ct);
    }

    public async Task<IEnumerable<FeeMapping>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.FeeMappings
            .OrderByDescending(f => f.Priority)
            .ToListAsync(ct);
    }

    public async Task AddAsync(FeeMapping entity, CancellationToken ct = default)
    {
        await _context.FeeMappings.AddAsync(entity, ct);
    }

    public Task UpdateAsync(FeeMapping entity, CancellationToken ct = default)
    {
        // Update marks the whole entity as modified and attaches it if the context isn't tracking
        // it, so saving writes every column.
        _context.FeeMappings.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(FeeMapping entity, CancellationToken ct = default)
    {
        _context.FeeMappings.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(FeeMappingId id, CancellationToken ct = default)
    {
        return await _context.FeeMappings.AnyAsync(f => f.Id == id, ct);
    }

    public async Task<IEnumerable<FeeMapping>> GetByPlatformAsync(MarketplacePlatform platform, CancellationToken ct = default)
    {
        // A null Platform is treated as applying to any platform, so those mappings are mixed in
        // with the requested platform's mappings and sorted together by Priority.
        return await _context.FeeMappings
            .Where(f => f.Platform == platform || f.Platform == null)
            .OrderByDescending(f => f.Priority)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<FeeMapping>> GetOrderedByPriorityAsync(MarketplacePlatform? platform = null, CancellationToken ct = default)
    {
        var query = _context.FeeMappings.AsQueryable();

        // When no platform is given, the filter is skipped and every mapping is returned.
        if (platform.HasValue)
        {
            query = query.Where(f => f.Platform == platform.Value || f.Platform == null);
        }

        // ThenBy on MarketplaceKey breaks Priority ties, so mappings with equal priority come back
        // in a repeatable order.
        return await query
            .OrderByDescending(f => f.Priority)
            .ThenBy(f => f.MarketplaceKey)
            .ToListAsync(ct);
    }
}
