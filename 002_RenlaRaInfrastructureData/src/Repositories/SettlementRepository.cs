/*
 * Reads and stages changes to Settlement rows through an Entity Framework Core context supplied by
 * the caller. Queries read the Settlements set, or SettlementLines for the count, and every list
 * query returns settlements newest period first. Add, update and delete only mark entities in the
 * context's change tracker; nothing reaches the database until whoever owns the context saves
 * changes. Several readers come in pairs: one leaves Lines unloaded, and an overload adds eager
 * loading of Lines when includeLines is true.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class SettlementRepository : ISettlementRepository
{
    private readonly RenlaRaDbContext _context;

    public SettlementRepository(RenlaRaDbContext context)
    {
        // Rejecting null here makes a misconfigured context fail at construction instead of at the
        // first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<Settlement?> GetByIdAsync(SettlementId id, CancellationToken ct = default)
    {
        // There is no Include, so Lines is not eagerly loaded; callers needing lines use
        // GetWithLinesAsync. The result is null when no settlement has this id.
        return await _context.Settlements
            .FirstOrDefaultAsync(s => s.Id == id, ct);
    }

    public async Task<IEnumerable<Settlement>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.Settlements
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task AddAsync(Settlement entity, CancellationToken ct = default)
    {
        await _context.Settlements.AddAsync(entity, ct);
    }

    public Task UpdateAsync(Settlement entity, CancellationToken ct = default)
    {
        // Update attaches the entity and marks it Modified, so its columns are written on the next
        // save. The method returns a completed task because no asynchronous work happens.
        _context.Settlements.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Settlement entity, CancellationToken ct = default)
    {
        // Remove only marks the entity Deleted; the row is removed when the context saves.
        _context.Settlements.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(SettlementId id, CancellationToken ct = default)
    {
        // AnyAsync asks the database whether a match exists without loading or tracking the
        // settlement.
        return await _context.Settlements.AnyAsync(s => s.Id == id, ct);
    }

    public async Task<IEnumerable<Settlement>> GetByMarketplaceAccountAsync(
        MarketplaceAccountId marketplaceAccountId, CancellationToken ct = default)
    {
        return await _context.Settlements
            .Where(s => s.MarketplaceAccountId == marketplaceAccountId)
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<Settlement>> GetByMarketplaceAccountAsync(
        MarketplaceAccountId marketplaceAccountId, bool includeLines, CancellationToken ct = default)
    {
        var query = _context.Settlements
            .Where(s => s.MarketplaceAccountId == marketplaceAccountId);

        // When includeLines is false, the result matches the two-argument overload above.
        if (includeLines)
        {
            query = query.Include(s => s.Lines);
        }

        return await query
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<Settlement>> GetByDateRangeAsync(
        MarketplaceAccountId marketplaceAccountId, DateOnly start, DateOnly end, CancellationToken ct = default)
    {
        // The filter keeps only settlements whose whole period lies inside start to end, with both
        // ends inclusive. A settlement that starts before start is dropped even if it overlaps the
        // range.
        return await _context.Settlements
            .Where(s => s.MarketplaceAccountId == marketplaceAccountId
                     && s.PeriodStart >= start && s.PeriodEnd <= end)
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<Settlement>> GetByDateRangeAsync(
        MarketplaceAccountId marketplaceAccountId, DateOnly start, DateOnly end, bool includeLines, CancellationToken ct = default)
    {
        var query = _context.Settlements
            .Where(s => s.MarketplaceAccountId == marketplaceAccountId
                     && s.PeriodStart >= start && s.PeriodEnd <= end);

        // Include is applied to the filtered query before ordering, so only the matching
        // settlements bring their lines.
        if (includeLines)
        {
            query = query.Include(s => s.Lines);
        }

        return await query
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<Settlement>> GetAllByDateRangeAsync(
        DateOnly start, DateOnly end, bool includeLines = false, CancellationToken ct = default)
    {
        // This uses the same containment rule as the per-account overloads but spans all
        // marketplace accounts.
        var query = _context.Settlements
            .Where(s => s.PeriodStart >= start && s.PeriodEnd <= end);

        if (includeLines)
        {
            query = query.Include(s => s.Lines);
        }

        return await query
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<Settlement?> GetByLineIdAsync(SettlementLineId lineId, CancellationToken ct = default)
    {
        // The filter finds the settlement that owns the line, and Include loads all of that
        // settlement's lines, not just the one asked for. The result is null when no line has this
        // id.
        return await _context.Settlements
            .Include(s => s.Lines)
            .FirstOrDefaultAsync(s => s.Lines.Any(l => l.Id == lineId), ct);
    }

    public async Task<Settlement?> GetWithLinesAsync(SettlementId id, CancellationToken ct = default)
    {
        return await _context.Settlements
            .Include(s => s.Lines)
            .FirstOrDefaultAsync(s => s.Id == id, ct);
    }

    public async Task<Settlement?> GetByExternalIdAsync(
        MarketplaceAccountId marketplaceAccountId, string externalSettlementId, CancellationToken ct = default)
    {
        // Both account and external id must match, so the same external id under another account
        // is not returned. If several rows match, FirstOrDefault picks one with no ordering
        // applied.
        return await _context.Settlements
            .FirstOrDefaultAsync(s => s.MarketplaceAccountId == marketplaceAccountId 
                                 && s.ExternalSettlementId == externalSettlementId, ct);
    }

    // ─── Mapping Queries ─────────────────────────────────────────────────────

    public async Task<IEnumerable<Settlement>> GetWithUnmappedLinesAsync(CancellationToken ct = default)
    {
        // Include loads every line of each matching settlement, including lines whose
        // MappingConfidence is not Unmapped, so callers must filter the lines again themselves.
        return await _context.Settlements
            .Include(s => s.Lines)
            .Where(s => s.Lines.Any(l => l.MappingConfidence == MappingConfidence.Unmapped))
            .OrderByDescending(s => s.PeriodStart)
            .ToListAsync(ct);
    }

    public async Task<int> GetUnmappedLineCountAsync(CancellationToken ct = default)
    {
        // The count runs directly on SettlementLines across all settlements, so no settlement is
        // loaded.
        return await _context.SettlementLines
            .CountAsync(l => l.MappingConfidence == MappingConfidence.Unmapped, ct);
    }
}
