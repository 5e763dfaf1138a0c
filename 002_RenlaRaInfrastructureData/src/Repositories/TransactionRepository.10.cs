/*
 * Reads transaction data for a single account through the shared _context, with each method
 * building an EF Core query filtered on AccountId and running it asynchronously. Rejected and
 * Deleted statuses count as inactive in the date, count and budget queries, while the two listing
 * methods select Confirmed rows or Pending and Imported rows by status. Budget aggregation groups
 * in the database by category and type, then merges the types of each category in memory. The
 * import-id lookup checks incoming ids against both ImportId and ExternalTransactionId to report
 * which already exist for the account.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// Returns the Date of the newest matching transaction as a DateTime, with ties on Date broken
    /// by CreatedAt, or null when the account has no matching rows.
    /// </summary>
    public async Task<DateTime?> GetLastTransactionDateTimeAsync(
        AccountId accountId,
        bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Transaction> query = _context.Transactions
            .Where(t => t.AccountId == accountId);

        if (activeOnly)
        {
            // exclude rejected or soft-deleted
            query = query.Where(t => t.Status != TransactionStatus.Rejected
                                  && t.Status != TransactionStatus.Deleted);
        }

        // Projecting to DateOnly? makes FirstOrDefaultAsync yield null on an empty result instead
        // of a default DateOnly, which is what lets the null check below detect an account without
        // transactions.
        DateOnly? latest = await query
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .Select(t => (DateOnly?)t.Date)
            .FirstOrDefaultAsync(cancellationToken);

        if (latest is null)    return null;

        // The stored value is date-only, so the returned DateTime always has a time of 00:00.
        return latest.Value.ToDateTime(TimeOnly.MinValue);
    }

    public async Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetBudgetAggregatesAsync(
        AccountId accountId,
        int months,
        Guid userId,
        CancellationToken cancellationToken = default)
    {
        // The window includes both ends, running from the same day months earlier through today;
        // months = 0 covers only today, and a negative value puts from after to, so nothing
        // matches.
        var to = DateOnly.FromDateTime(DateTime.Today);
        var from = to.AddMonths(-months);

        // Pull only what we need; do aggregation in the DB for speed on big datasets.
        var grouped = await _context.Transactions
            .Where(t =>
                t.AccountId == accountId &&
                t.Date >= from && t.Date <= to &&
                t.Status != TransactionStatus.Rejected &&
                t.Status != TransactionStatus.Deleted)
            .GroupBy(t => new { t.CategoryId, t.Type })
            .Select(g => new
            {
                g.Key.CategoryId,
                g.Key.Type,
                Amount = g.Sum(t => t.Amount),
                Count = g.Count()
            })
            .ToListAsync(cancellationToken);

        // Merges the per-type rows of each category by summing amounts and counts; for example,
        // rows with amounts 100 and -40 and counts 2 and 1 become an aggregate of (60, 3).
        return grouped
            .GroupBy(x => x.CategoryId)
            .ToDictionary(
                g => g.Key,
                g => new CategoryAmountAggregate(g.Sum(x => x.Amount), g.Sum(x => x.Count)));
    }

    public async Task<IReadOnlyList<Transaction>> GetByAccountAsync(
      AccountId accountId,
      CancellationToken cancellationToken = default)
    {
        // Returns Confirmed rows only; Pending and Imported rows are returned by
        // GetPendingByAccountAsync instead.
        var rows = await _context.Transactions
            .Where(t => t.AccountId == accountId && t.Status == TransactionStatus.Confirmed)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);

        return rows;
    }

    public async Task<IReadOnlyList<Transaction>> GetPendingByAccountAsync(
      AccountId accountId,
      CancellationToken cancellationToken = default)
    {
        var rows = await _context.Transactions
            .Where(t => t.AccountId == accountId
                        && (t.Status == TransactionStatus.Pending || t.Status == TransactionStatus.Imported))
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .ToListAsync(cancellationToken);

        return rows;
    }

    public async Task<int> GetTransactionsCountAsync(AccountId accountId, bool activeOnly = false, CancellationToken cancellationToken = default)
    {
        IQueryable<Transaction> query = _context.Transactions
            .Where(t => t.AccountId == accountId);

        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Rejected
                                  && t.Status != TransactionStatus.Deleted);
        }

        // Uses the same inactive filter as GetLastTransactionDateTimeAsync, so the date and the
        // count agree on which rows they consider.
        return await query.CountAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetExistingImportIdsAsync(
       AccountId accountId,
       IEnumerable<string> importIds,
       CancellationToken cancellationToken = default)
    {
        // We need to check for existence of the import id across ALL transactions of the account.
        // If it exists, it should not be re-imported.
        var importIdList = importIds.ToList();
        // importIds is enumerated once into a list, and an empty list returns before either
        // database query is run.
        if (importIdList.Count == 0) return Array.Empty<string>();

        // Standard duplicate check based on Import Id
        var importedIds = await _context.Transactions
                     .Where(t => t.AccountId == accountId
                                && t.ImportId != null
                                && importIdList.Contains(t.ImportId))
                    .Select(t => t.ImportId!)
                    .ToListAsync(cancellationToken);

        // 2. Check for transactions that have an externalTransactionId
        // that matches one of our incoming import IDs.
        // We only do this if we actually have import IDs to check against.
        var externallyIdentifiedIds = await _context.Transactions
                  .Where(t => t.AccountId == accountId
                             && t.ExternalTransactionId != null
                             && importIdList.Contains(t.ExternalTransactionId))
                  .Select(t => t.ExternalTransactionId!)
                  .ToListAsync(cancellationToken);

        // Combine and return unique results
        return importedIds.Union(externallyIdentifiedIds).Distinct().ToList();
    }
}
