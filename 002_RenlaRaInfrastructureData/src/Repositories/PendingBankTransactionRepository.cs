/*
 * Reads and stages changes to PendingBankTransactions through an EF Core RenlaRaDbContext. Add,
 * AddRange, Update and Delete only mark entities on the context, and nothing here calls
 * SaveChanges, so callers must save through the context before the changes take effect. The
 * queries filter by internal account, linked bank account, status or date range, and all list
 * queries return rows with the newest Date first. Existence checks on the pair of linked account
 * and external transaction id let callers find rows already stored before they add more.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class PendingBankTransactionRepository : IPendingBankTransactionRepository
{
    /// <summary>
    /// Shared with any other repository given the same context, so changes staged here are saved
    /// with theirs in one SaveChanges call.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public PendingBankTransactionRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<PendingBankTransaction?> GetByIdAsync(PendingBankTransactionId id, CancellationToken ct = default)
    {
        return await _context.PendingBankTransactions
            .FirstOrDefaultAsync(p => p.Id == id, ct);
    }

    public async Task<IEnumerable<PendingBankTransaction>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.PendingBankTransactions
            .OrderByDescending(p => p.Date)
            .ToListAsync(ct);
    }

    public async Task AddAsync(PendingBankTransaction entity, CancellationToken ct = default)
    {
        await _context.PendingBankTransactions.AddAsync(entity, ct);
    }

    public async Task AddRangeAsync(IEnumerable<PendingBankTransaction> entities, CancellationToken ct = default)
    {
        await _context.PendingBankTransactions.AddRangeAsync(entities, ct);
    }

    /// <summary>
    /// Update marks the entity and its reachable graph as modified without any database call, so
    /// the method completes synchronously and ignores ct.
    /// </summary>
    public Task UpdateAsync(PendingBankTransaction entity, CancellationToken ct = default)
    {
        _context.PendingBankTransactions.Update(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Remove only marks the entity as deleted; the row stays until the context is saved.
    /// </summary>
    public Task DeleteAsync(PendingBankTransaction entity, CancellationToken ct = default)
    {
        _context.PendingBankTransactions.Remove(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Both values must match, so the same external id under a different linked account does not
    /// count as existing.
    /// </summary>
    public async Task<bool> ExistsAsync(LinkedBankAccountId linkedAccountId, string externalTransactionId, CancellationToken ct = default)
    {
        return await _context.PendingBankTransactions
            .AnyAsync(p => p.LinkedAccountId == linkedAccountId && p.ExternalTransactionId == externalTransactionId, ct);
    }

    public async Task<IEnumerable<PendingBankTransaction>> GetByAccountAsync(AccountId accountId, PendingTransactionStatus? status = null, CancellationToken ct = default)
    {
        var query = _context.PendingBankTransactions
            .Where(p => p.InternalAccountId == accountId);

        // A null status returns rows in every status for the account.
        if (status.HasValue)
        {
            query = query.Where(p => p.Status == status.Value);
        }

        // Within one Date, ImportedAt descending puts the most recently imported row first.
        return await query
            .OrderByDescending(p => p.Date)
            .ThenByDescending(p => p.ImportedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<PendingBankTransaction>> GetByLinkedAccountAsync(LinkedBankAccountId linkedAccountId, PendingTransactionStatus? status = null, CancellationToken ct = default)
    {
        var query = _context.PendingBankTransactions
            .Where(p => p.LinkedAccountId == linkedAccountId);

        if (status.HasValue)
        {
            query = query.Where(p => p.Status == status.Value);
        }

        return await query
            .OrderByDescending(p => p.Date)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<PendingBankTransaction>> GetForReviewAsync(AccountId? accountId = null, CancellationToken ct = default)
    {
        var query = _context.PendingBankTransactions
            .Where(p => p.Status == PendingTransactionStatus.ForReview);

        // With a null accountId, ForReview rows from all accounts are returned.
        if (accountId != null)
        {
            query = query.Where(p => p.InternalAccountId == accountId);
        }

        return await query
            .OrderByDescending(p => p.Date)
            .ThenByDescending(p => p.ImportedAt)
            .ToListAsync(ct);
    }

    public async Task<int> GetCountByStatusAsync(AccountId accountId, PendingTransactionStatus status, CancellationToken ct = default)
    {
        return await _context.PendingBankTransactions
            .CountAsync(p => p.InternalAccountId == accountId && p.Status == status, ct);
    }

    public async Task<(int forReview, int matched, int excluded)> GetStatusCountsAsync(AccountId accountId, CancellationToken ct = default)
    {
        // Grouping runs in the database and yields one entry per status that has rows, so statuses
        // with no rows are simply absent from the list.
        var counts = await _context.PendingBankTransactions
            .Where(p => p.InternalAccountId == accountId)
            .GroupBy(p => p.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(ct);

        // Absent statuses fall back to 0, so 3 ForReview rows and nothing else give (3, 0, 0); any
        // status other than these three is not reported.
        var forReview = counts.FirstOrDefault(c => c.Status == PendingTransactionStatus.ForReview)?.Count ?? 0;
        var matched = counts.FirstOrDefault(c => c.Status == PendingTransactionStatus.Matched)?.Count ?? 0;
        var excluded = counts.FirstOrDefault(c => c.Status == PendingTransactionStatus.Excluded)?.Count ?? 0;

        return (forReview, matched, excluded);
    }

    public async Task<decimal> GetForReviewAmountAsync(AccountId accountId, CancellationToken ct = default)
    {
        // "For review" means the ForReview status, matching GetForReviewAsync. SumAsync over no rows
        // returns 0 rather than failing.
        return await _context.PendingBankTransactions
            .Where(p => p.InternalAccountId == accountId && (p.Status == PendingTransactionStatus.ForReview))
            .SumAsync(p => p.Amount, ct);
    }

    public async Task<IEnumerable<string>> GetExistingExternalIdsAsync(
        LinkedBankAccountId linkedAccountId, 
        IEnumerable<string> externalIds, 
        CancellationToken ct = default)
    {
        // The list is built before the query runs, so the database filter checks each row against
        // these values; an empty input returns an empty result.
        var externalIdList = externalIds.ToList();
        
        // Rows whose external id is null never match, and an id appears once per matching row, so
        // it can be repeated.
        return await _context.PendingBankTransactions
            .Where(p => p.LinkedAccountId == linkedAccountId && externalIdList.Contains(p.ExternalTransactionId!))
            .Select(p => p.ExternalTransactionId!)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<PendingBankTransaction>> GetByDateRangeAsync(
        AccountId accountId, 
        DateTime startDate, 
        DateTime endDate, 
        CancellationToken ct = default)
    {
        // Both bounds are inclusive and compare full DateTime values, so if Date carries a time of
        // day, an endDate at midnight excludes rows later on that same day.
        return await _context.PendingBankTransactions
            .Where(p => p.InternalAccountId == accountId 
                && p.Date >= startDate 
                && p.Date <= endDate)
            .OrderByDescending(p => p.Date)
            .ToListAsync(ct);
    }
}
