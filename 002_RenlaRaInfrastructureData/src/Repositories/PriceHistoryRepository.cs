/*
 * Reads and writes price history rows for securities through the database context passed into the
 * constructor. The add and prune methods only stage changes on that context and never save, so a
 * caller must save the context before the changes reach the database. The query methods filter by
 * security and optional date bounds, and return rows in ascending price date order, except for the
 * single-row lookups.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class PriceHistoryRepository : IPriceHistoryRepository
{
    private readonly RenlaRaDbContext _context;

    public PriceHistoryRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task AddAsync(PriceHistory priceHistory, CancellationToken cancellationToken = default)
    {
        await _context.PriceHistory.AddAsync(priceHistory, cancellationToken);
    }

    public async Task AddRangeAsync(IEnumerable<PriceHistory> priceHistories, CancellationToken cancellationToken = default)
    {
        await _context.PriceHistory.AddRangeAsync(priceHistories, cancellationToken);
    }

    public async Task<IReadOnlyList<PriceHistory>> GetBySecurityAsync(
        SecurityId securityId,
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default)
    {
        // Both date bounds are inclusive, and a null bound leaves that side of the range open.
        var query = _context.PriceHistory
            .Where(p => p.SecurityId == securityId);
        
        if (startDate.HasValue)
            query = query.Where(p => p.PriceDate >= startDate.Value);
        
        if (endDate.HasValue)
            query = query.Where(p => p.PriceDate <= endDate.Value);
        
        return await query
            .OrderBy(p => p.PriceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<PriceHistory?> GetLatestAsync(SecurityId securityId, CancellationToken cancellationToken = default)
    {
        // Returns null when the security has no price rows at all.
        return await _context.PriceHistory
            .Where(p => p.SecurityId == securityId)
            .OrderByDescending(p => p.PriceDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<PriceHistory?> GetPriceOnDateAsync(
        SecurityId securityId,
        DateTime date,
        CancellationToken cancellationToken = default)
    {
        // Compares calendar dates only, so a row stamped late on the requested day still matches.
        // When that day has no row, the most recent earlier row is returned, and null only if
        // nothing exists on or before it.
        return await _context.PriceHistory
            .Where(p => p.SecurityId == securityId && p.PriceDate.Date <= date.Date)
            .OrderByDescending(p => p.PriceDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<IReadOnlyDictionary<SecurityId, IReadOnlyList<PriceHistory>>> GetBySecuritiesAsync(
        IEnumerable<SecurityId> securityIds,
        DateTime? startDate = null,
        DateTime? endDate = null,
        CancellationToken cancellationToken = default)
    {
        var idList = securityIds.ToList();
        
        // An empty id list returns an empty dictionary without running a query.
        if (idList.Count == 0)
            return new Dictionary<SecurityId, IReadOnlyList<PriceHistory>>();
        
        var query = _context.PriceHistory
            .Where(p => idList.Contains(p.SecurityId));
        
        if (startDate.HasValue)
            query = query.Where(p => p.PriceDate >= startDate.Value);
        
        if (endDate.HasValue)
            query = query.Where(p => p.PriceDate <= endDate.Value);
        
        var prices = await query
            .OrderBy(p => p.PriceDate)
            .ToListAsync(cancellationToken);
        
        // Securities with no matching rows are left out of the dictionary rather than mapped to
        // empty lists. GroupBy keeps the date order within each group.
        return prices
            .GroupBy(p => p.SecurityId)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<PriceHistory>)g.ToList());
    }

    public async Task<int> PruneHistoryAsync(
        SecurityId securityId,
        DateTime keepSince,
        CancellationToken cancellationToken = default)
    {
        // keepSince is exclusive, so a row dated exactly at it is kept. The returned count is the
        // number of rows staged for removal, not yet deleted.
        var oldPrices = await _context.PriceHistory
            .Where(p => p.SecurityId == securityId && p.PriceDate < keepSince)
            .ToListAsync(cancellationToken);
        
        _context.PriceHistory.RemoveRange(oldPrices);
        
        return oldPrices.Count;
    }
}
