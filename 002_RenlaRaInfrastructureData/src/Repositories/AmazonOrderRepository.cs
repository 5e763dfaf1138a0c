/*
 * Reads and stages Amazon order records through one injected EF Core context. It offers lookups by
 * id, signature, charge identifier, matched transaction, date range and match status, plus
 * aggregate queries for status counts, ship-date bounds, latest import time and total spend. Most
 * list queries eager-load Items and sort by newest ship date. Add, Update, UpdateAsync and Delete
 * only stage changes on the context, and nothing in this class saves them, so the caller must
 * commit through the same context afterward.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Amazon order repository implementation using EF Core
/// </summary>
public class AmazonOrderRepository : IAmazonOrderRepository
{
    /// <summary>
    /// Every query and staged change goes through this shared context, so whoever owns the context
    /// also controls its lifetime and when changes are saved.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public AmazonOrderRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Items is not included here; use GetByIdWithItemsAsync when the collection must be loaded by
    /// the query.
    /// </summary>
    public async Task<AmazonOrder?> GetByIdAsync(AmazonOrderId id, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .FirstOrDefaultAsync(o => o.Id == id, ct);
    }

    public async Task<AmazonOrder?> GetByIdWithItemsAsync(AmazonOrderId id, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .FirstOrDefaultAsync(o => o.Id == id, ct);
    }

    /// <summary>
    /// If several orders share a signature, no ordering decides which one comes back.
    /// </summary>
    public async Task<AmazonOrder?> GetBySignatureAsync(string signature, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .FirstOrDefaultAsync(o => o.OrderSignature == signature, ct);
    }

    public async Task<IReadOnlyList<AmazonOrder>> GetUnmatchedAsync(CancellationToken ct = default)
    {
        // Pending, Unmatched and ReviewRequired all count as not yet matched; ReviewRequired orders
        // appear here as well as in GetNeedingReviewAsync.
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.MatchStatus == AmazonMatchStatus.Unmatched ||
                        o.MatchStatus == AmazonMatchStatus.Pending ||
                        o.MatchStatus == AmazonMatchStatus.ReviewRequired)
            .OrderByDescending(o => o.ShipDate)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<AmazonOrder>> GetNeedingReviewAsync(CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.MatchStatus == AmazonMatchStatus.ReviewRequired)
            .OrderByDescending(o => o.ShipDate)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Both bounds are inclusive, so passing the same day as start and end returns that day's
    /// orders, and a start after end yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<AmazonOrder>> GetByDateRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.ShipDate >= start && o.ShipDate <= end)
            .OrderByDescending(o => o.ShipDate)
            .ToListAsync(ct);
    }

    /// <summary>
    /// This returns a list because the query does not treat OrderId as unique, and several stored
    /// records can carry the same value.
    /// </summary>
    public async Task<IReadOnlyList<AmazonOrder>> GetByOrderIdAsync(string orderId, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.OrderId == orderId)
            .OrderByDescending(o => o.ShipDate)
            .ToListAsync(ct);
    }

    /// <summary>
    /// This sorts by ImportedAt rather than ShipDate, so limit 100 returns the 100 most recently
    /// imported orders, and limit 0 returns an empty list.
    /// </summary>
    public async Task<IReadOnlyList<AmazonOrder>> GetAllWithItemsAsync(int limit = 100, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .OrderByDescending(o => o.ImportedAt)
            .Take(limit)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<AmazonOrder>> GetByMatchStatusAsync(AmazonMatchStatus status, CancellationToken ct = default)
    {
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.MatchStatus == status)
            .OrderByDescending(o => o.ShipDate)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Grouping runs in the database, so a status with no orders is absent from the dictionary
    /// rather than mapped to zero.
    /// </summary>
    public async Task<Dictionary<AmazonMatchStatus, int>> GetMatchStatusCountsAsync(CancellationToken ct = default)
    {
        var counts = await _context.AmazonOrders
            .GroupBy(o => o.MatchStatus)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(ct);

        return counts.ToDictionary(x => x.Status, x => x.Count);
    }

    public async Task<DateOnly?> GetEarliestShipDateAsync(CancellationToken ct = default)
    {
        // The existence check is needed because MinAsync over a non-nullable DateOnly throws on an
        // empty set, at the cost of a second query.
        if (!await _context.AmazonOrders.AnyAsync(ct))
            return null;

        return await _context.AmazonOrders.MinAsync(o => o.ShipDate, ct);
    }

    public async Task<DateOnly?> GetLatestShipDateAsync(CancellationToken ct = default)
    {
        // This uses the same guard as above, because MaxAsync on an empty non-nullable set would
        // throw.
        if (!await _context.AmazonOrders.AnyAsync(ct))
            return null;

        return await _context.AmazonOrders.MaxAsync(o => o.ShipDate, ct);
    }

    public async Task<DateTime?> GetLastSyncTimeAsync(CancellationToken ct = default)
    {
        // Casting to DateTime? makes MaxAsync return null on an empty table instead of throwing,
        // which avoids a separate AnyAsync round trip.
        return await _context.AmazonOrders.MaxAsync(o => (DateTime?)o.ImportedAt, ct);
    }

    public async Task<decimal> GetTotalSpentAsync(CancellationToken ct = default)
    {
        // On an empty table the sum is 0.
        return await _context.AmazonOrders.SumAsync(o => o.GrandTotal, ct);
    }

    public async Task<bool> ExistsBySignatureAsync(string signature, CancellationToken ct = default)
    {
        return await _context.AmazonOrders.AnyAsync(o => o.OrderSignature == signature, ct);
    }

    public void Add(AmazonOrder order)
    {
        _context.AmazonOrders.Add(order);
    }

    public void Update(AmazonOrder order)
    {
        _context.AmazonOrders.Update(order);
    }

    /// <summary>
    /// Nothing here is awaited; the update is staged synchronously and a completed task is returned
    /// to fit the async signature.
    /// </summary>
    public Task UpdateAsync(AmazonOrder order, CancellationToken ct = default)
    {
        Update(order);
        return Task.CompletedTask;
    }

    public void Delete(AmazonOrder order)
    {
        _context.AmazonOrders.Remove(order);
    }

    public async Task<AmazonOrder?> GetByMatchedTransactionIdAsync(Guid transactionId, CancellationToken ct = default)
    {
        // The raw Guid is wrapped in TransactionId so the comparison matches the typed
        // MatchedTransactionId property.
        var targetId = new TransactionId(transactionId);
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .FirstOrDefaultAsync(o => o.MatchedTransactionId == targetId, ct);
    }

    public async Task<AmazonOrder?> GetByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default)
    {
        // Null or blank input returns null without querying, so it never matches a stored blank
        // identifier.
        if (string.IsNullOrWhiteSpace(chargeIdentifier))
            return null;

        return await _context.AmazonOrders
            .Include(o => o.Items)
            .FirstOrDefaultAsync(o => o.ChargeIdentifier == chargeIdentifier, ct);
    }

    public async Task<AmazonOrder?> GetByChargeIdentifierStartsWithAsync(string partialChargeId, CancellationToken ct = default)
    {
        // A minimum of five characters applies: "ABCD" returns null without a query, while "ABCDE"
        // runs a prefix search.
        if (string.IsNullOrWhiteSpace(partialChargeId) || partialChargeId.Length < 5)
            return null;

        // The null check keeps orders without a charge identifier out of the prefix match, and
        // with no ordering, several matches return an arbitrary one.
        return await _context.AmazonOrders
            .Include(o => o.Items)
            .Where(o => o.ChargeIdentifier != null && o.ChargeIdentifier.StartsWith(partialChargeId))
            .FirstOrDefaultAsync(ct);
    }
}
