/*
 * Reads and writes AmazonCharge records through an EF Core context for the rest of the
 * application. The lookup methods differ in how much of the charge-to-order graph they eager-load:
 * nothing, only ChargeOrders, or ChargeOrders with each Order and its Items. Add, Update and
 * Delete only stage changes on the context, and nothing reaches the database until that context is
 * saved. Blank identifiers return null or false without running a query.
 */
using RenlaRa.Domain.Amazon;
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class AmazonChargeRepository : IAmazonChargeRepository
{
    /// <summary>
    /// Every query and every staged change in this class goes through this one context instance.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public AmazonChargeRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<AmazonCharge?> GetByIdAsync(AmazonChargeId id, CancellationToken ct = default)
    {
        return await _context.AmazonCharges.FirstOrDefaultAsync(c => c.Id == id, ct);
    }

    public async Task<AmazonCharge?> GetByIdWithOrdersAsync(AmazonChargeId id, CancellationToken ct = default)
    {
        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .ThenInclude(co => co.Order)
            .ThenInclude(o => o.Items)
            .FirstOrDefaultAsync(c => c.Id == id, ct);
    }

    public async Task<AmazonCharge?> GetByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(chargeIdentifier))
            return null;

        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .FirstOrDefaultAsync(c => c.ChargeIdentifier == chargeIdentifier, ct);
    }

    /// <summary>
    /// A blank prefix, or one under five characters, returns null without querying. No ordering is
    /// applied, so if several identifiers share the prefix, the database decides which one comes
    /// back. No related orders are loaded.
    /// </summary>
    public async Task<AmazonCharge?> GetByChargeIdentifierStartsWithAsync(string partialId, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(partialId) || partialId.Length < 5)
            return null;

        return await _context.AmazonCharges
            .Where(c => c.ChargeIdentifier.StartsWith(partialId))
            .FirstOrDefaultAsync(ct);
    }

    public async Task<AmazonCharge?> GetByChargeIdentifierWithOrdersAsync(string chargeIdentifier, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(chargeIdentifier))
            return null;

        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .ThenInclude(co => co.Order)
            .ThenInclude(o => o.Items)
            .FirstOrDefaultAsync(c => c.ChargeIdentifier == chargeIdentifier, ct);
    }

    /// <summary>
    /// A charge counts as unmatched when MatchedTransactionId is null. Results are sorted newest
    /// charge date first.
    /// </summary>
    public async Task<IReadOnlyList<AmazonCharge>> GetUnmatchedAsync(CancellationToken ct = default)
    {
        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .Where(c => c.MatchedTransactionId == null)
            .OrderByDescending(c => c.ChargeDate)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<AmazonCharge>> GetByDateRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default)
    {
        // Both bounds are inclusive. If start is after end, the list is empty.
        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .Where(c => c.ChargeDate >= start && c.ChargeDate <= end)
            .OrderByDescending(c => c.ChargeDate)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<AmazonCharge>> GetByAmountAndDateRangeWithOrdersAsync(
        decimal amount,
        decimal amountTolerance,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken ct = default)
    {
        // The tolerance widens the window equally on both sides. For example, an amount of 49.99
        // with a tolerance of 0.50 gives 49.49 to 50.49 inclusive. A negative tolerance puts the
        // minimum above the maximum, so nothing matches.
        var minAmount = amount - amountTolerance;
        var maxAmount = amount + amountTolerance;

        // Load all candidates into memory first, then order by closest amount
        // This avoids EF Core expression tree issues with Math.Abs
        var candidates = await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
                .ThenInclude(co => co.Order)
                .ThenInclude(o => o.Items)
            .Where(c => c.ChargeAmount >= minAmount && c.ChargeAmount <= maxAmount
                     && c.ChargeDate >= startDate && c.ChargeDate <= endDate)
            .ToListAsync(ct);

        // Sorts in memory by absolute distance from the requested amount. For example, with an
        // amount of 50.00, charges of 50.30 and 49.80 are 0.30 and 0.20 away, so 49.80 comes
        // first. LINQ OrderBy is stable, so ties keep the order the query returned.
        return candidates
            .OrderBy(c => c.ChargeAmount >= amount ? c.ChargeAmount - amount : amount - c.ChargeAmount)
            .ToList();
    }

    public async Task<IReadOnlyList<AmazonCharge>> GetAllWithOrdersAsync(int limit = 1000, CancellationToken ct = default)
    {
        // Takes the most recently imported charges, up to the limit. Unlike the lookups by id,
        // this does not load order Items.
        return await _context.AmazonCharges
            .Include(c => c.ChargeOrders)
            .ThenInclude(co => co.Order)
            .OrderByDescending(c => c.ImportedAt)
            .Take(limit)
            .ToListAsync(ct);
    }

    public async Task<bool> ExistsByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(chargeIdentifier))
            return false;

        return await _context.AmazonCharges.AnyAsync(c => c.ChargeIdentifier == chargeIdentifier, ct);
    }

    public async Task<DateTime?> GetLastSyncTimeAsync(CancellationToken ct = default)
    {
        // The cast to nullable makes an empty table return null instead of throwing.
        return await _context.AmazonCharges.MaxAsync(c => (DateTime?)c.ImportedAt, ct);
    }

    public async Task<decimal> GetTotalAmountAsync(CancellationToken ct = default)
    {
        // On an empty table the sum is 0.
        return await _context.AmazonCharges.SumAsync(c => c.ChargeAmount, ct);
    }

    public async Task<(int, int)> GetMatchCountsAsync(CancellationToken ct = default)
    {
        // This runs two separate queries. In the returned tuple, the first value is matched and
        // the second is unmatched.
        var matched = await _context.AmazonCharges.CountAsync(c => c.MatchedTransactionId != null, ct);
        var unmatched = await _context.AmazonCharges.CountAsync(c => c.MatchedTransactionId == null, ct);
        return (matched, unmatched);
    }

    public void Add(AmazonCharge charge)
    {
        _context.AmazonCharges.Add(charge);
    }

    public void Update(AmazonCharge charge)
    {
        // The context tracks the charge as modified, so saving writes all of its properties, even
        // for an instance loaded elsewhere.
        _context.AmazonCharges.Update(charge);
    }

    public void Delete(AmazonCharge charge)
    {
        _context.AmazonCharges.Remove(charge);
    }
}
