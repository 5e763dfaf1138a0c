/*
 * Reads transactions and their splits through the Entity Framework context: lookup by id with
 * splits loaded, a payee's latest transactions, and per-category monthly totals summed in the
 * database and then regrouped by currency in memory.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository(RenlaRaContext context) : ITransactionRepository
{
    public async Task<Transaction?> FindByIdAsync(TransactionId id, CancellationToken cancellationToken)
    {
        return await context.Transactions
            .Include(t => t.Splits)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    /// <summary>
    /// Newest dates come first, and at most limit rows are returned; splits are not loaded here.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindRecentByPayeeAsync(
        PayeeId payeeId, int limit, CancellationToken cancellationToken)
    {
        return await context.Transactions
            .Where(t => t.PayeeId == payeeId)
            .OrderByDescending(t => t.Date)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetMonthlyCategoryAggregatesAsync(
        DateOnly asOf, CancellationToken cancellationToken)
    {
        // The window is half-open: any asOf in a month covers its first day up to, but not
        // including, the first day of the next month.
        var monthStart = new DateOnly(asOf.Year, asOf.Month, 1);
        var monthEnd = monthStart.AddMonths(1);

        // Splits with no category or voided transactions are skipped, and sums are computed per
        // category and currency pair.
        var rows = await context.TransactionSplits
            .Where(s => s.CategoryId != null
                        && s.Transaction != null
                        && s.Transaction.Date >= monthStart
                        && s.Transaction.Date < monthEnd
                        && s.Transaction.Status != TransactionStatus.Void)
            .GroupBy(s => new { s.CategoryId!.Value, s.Transaction!.Currency })
            .Select(g => new AggregateRow
            {
                CategoryId = g.Key.Value,
                Currency = g.Key.Currency,
                Amount = g.Sum(s => s.Amount)
            })
            .ToListAsync(cancellationToken);

        // Each category and currency pair occurs only once, so the inner currency map cannot hit a
        // duplicate key.
        return rows
            .GroupBy(r => r.CategoryId)
            .Select(g => new CategoryAmountAggregate(
                new CategoryId(g.Key),
                g.ToDictionary(r => r.Currency, r => r.Amount)))
            .ToDictionary(a => a.CategoryId);
    }
}
