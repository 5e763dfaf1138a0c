/*
 * Repository over the EF Core context's MarketplaceAccounts set. Reads run queries straight away
 * and return the result as lists. Add, update and delete only stage changes in the shared context,
 * so nothing is written to the database until that same context saves.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class MarketplaceAccountRepository : IMarketplaceAccountRepository
{
    private readonly RenlaRaDbContext _context;

    public MarketplaceAccountRepository(RenlaRaDbContext context)
    {
        // The injected context is held for this repository's lifetime, so staged changes and
        // queries share one change tracker.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<MarketplaceAccount?> GetByIdAsync(MarketplaceAccountId id, CancellationToken ct = default)
    {
        // Gives null when no account has this id.
        return await _context.MarketplaceAccounts
            .FirstOrDefaultAsync(m => m.Id == id, ct);
    }

    public async Task<IEnumerable<MarketplaceAccount>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.MarketplaceAccounts.ToListAsync(ct);
    }

    public async Task AddAsync(MarketplaceAccount entity, CancellationToken ct = default)
    {
        // The entity is only marked as Added here; the insert happens when the context saves.
        await _context.MarketplaceAccounts.AddAsync(entity, ct);
    }

    public Task UpdateAsync(MarketplaceAccount entity, CancellationToken ct = default)
    {
        // Update marks the entity as Modified, so every mapped column is written on save. The
        // cancellation token is not used.
        _context.MarketplaceAccounts.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(MarketplaceAccount entity, CancellationToken ct = default)
    {
        // Marks the entity as Deleted; the row is removed only when the context saves.
        _context.MarketplaceAccounts.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(MarketplaceAccountId id, CancellationToken ct = default)
    {
        // Checks for a matching row without loading or tracking the entity.
        return await _context.MarketplaceAccounts.AnyAsync(m => m.Id == id, ct);
    }

    public async Task<IEnumerable<MarketplaceAccount>> GetByPlatformAsync(MarketplacePlatform platform, CancellationToken ct = default)
    {
        // Sorting by Name keeps the list in a fixed order for callers.
        return await _context.MarketplaceAccounts
            .Where(m => m.Platform == platform)
            .OrderBy(m => m.Name)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<MarketplaceAccount>> GetActiveAsync(CancellationToken ct = default)
    {
        // Only accounts with Active status are returned, sorted by Name.
        return await _context.MarketplaceAccounts
            .Where(m => m.Status == MarketplaceAccountStatus.Active)
            .OrderBy(m => m.Name)
            .ToListAsync(ct);
    }
}
