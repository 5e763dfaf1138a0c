/*
 * Sums transaction amounts per category over several date windows that end at or around an as-of
 * date. Two grouped database queries run one after the other: the first covers categorized
 * transactions that have no splits, and the second covers split lines joined to their parent
 * transaction for its date and status. The rows from both are then merged in memory into one
 * dictionary keyed by category, adding counts and totals where a category appears in both results.
 * The window bounds come from CategoryAmountDateRanges.For and are captured by the query
 * expressions as plain local values.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Categories.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Data access for transactions.
/// </summary>
public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// This is the only state the repository keeps, and both aggregate queries go through it, so
    /// they share one connection.
    /// </summary>
    private readonly ApplicationDbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionRepository"/> class.
    /// </summary>
    /// <param name="context">The application db context.</param>
    public TransactionRepository(ApplicationDbContext context)
    {
        // The context is stored as given, and no other setup happens here.
        _context = context;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetCategoryAmountAggregatesAsync(
        DateOnly asOf,
        CancellationToken cancellationToken = default)
    {
        // EF Core 10 SIGTRAPs opening an execution strategy while another result set is
        // still open on the same connection, so the two queries below are awaited in
        // sequence (the second only starts once the first has fully materialized).

        var ranges = CategoryAmountDateRanges.For(asOf);
        // The open-ended windows (this month, this quarter, last 30/60/90 days, year to date) test
        // only Date >= start. Last month and last quarter also test Date <= end, and that end is
        // inclusive.
        var thisMonthStart = ranges.ThisMonthStart;
        var lastMonthStart = ranges.LastMonthStart;
        var lastMonthEnd = ranges.LastMonthEnd;
        var thisQuarterStart = ranges.ThisQuarterStart;
        var lastQuarterStart = ranges.LastQuarterStart;
        var lastQuarterEnd = ranges.LastQuarterEnd;
        var last30Start = ranges.Last30Start;
        var last60Start = ranges.Last60Start;
        var last90Start = ranges.Last90Start;
        var ytdStart = ranges.YtdStart;

        // Cancelled and void rows are excluded. Transfers and split parents are left out
        // here; split amounts are counted by the second query under their own categories.
        var parentRows = await _context.Transactions
            .Where(t => t.Status != TransactionStatus.Void
                && t.Status != TransactionStatus.Cancelled
                && t.TransferPairId == null
                && t.CategoryId != null
                && !t.Splits.Any())
            .GroupBy(t => t.CategoryId!)
            .Select(g => new AggregateRow
            {
                CategoryId = g.Key,
                Count = g.Count(),
                AllTime = g.Sum(t => t.Amount.Amount),
                Ytd = g.Sum(t => t.Date >= ytdStart ? t.Amount.Amount : 0m),
                ThisMonth = g.Sum(t => t.Date >= thisMonthStart ? t.Amount.Amount : 0m),
                LastMonth = g.Sum(t => t.Date >= lastMonthStart && t.Date <= lastMonthEnd ? t.Amount.Amount : 0m),
                ThisQuarter = g.Sum(t => t.Date >= thisQuarterStart ? t.Amount.Amount : 0m),
                LastQuarter = g.Sum(t => t.Date >= lastQuarterStart && t.Date <= lastQuarterEnd ? t.Amount.Amount : 0m),
                Last30 = g.Sum(t => t.Date >= last30Start ? t.Amount.Amount : 0m),
                Last60 = g.Sum(t => t.Date >= last60Start ? t.Amount.Amount : 0m),
                Last90 = g.Sum(t => t.Date >= last90Start ? t.Amount.Amount : 0m)
            })
            .ToListAsync(cancellationToken);

        // Each split line counts as its own row and takes its parent's Date, so a transaction with
        // two splits in the same category adds 2 to that category's count. Status and transfer
        // filters come from the parent, while the category comes from the split.
        var splitRows = await _context.TransactionSplits
            .Join(_context.Transactions, s => s.TransactionId, t => t.Id, (s, t) => new { s, t })
            .Where(x => x.t.Status != TransactionStatus.Void
                && x.t.Status != TransactionStatus.Cancelled
                && x.t.TransferPairId == null
                && x.s.CategoryId != null)
            .GroupBy(x => x.s.CategoryId!, x => new { x.s.Amount, x.t.Date })
            .Select(g => new AggregateRow
            {
                CategoryId = g.Key,
                Count = g.Count(),
                AllTime = g.Sum(x => x.Amount.Amount),
                Ytd = g.Sum(x => x.Date >= ytdStart ? x.Amount.Amount : 0m),
                ThisMonth = g.Sum(x => x.Date >= thisMonthStart ? x.Amount.Amount : 0m),
                LastMonth = g.Sum(x => x.Date >= lastMonthStart && x.Date <= lastMonthEnd ? x.Amount.Amount : 0m),
                ThisQuarter = g.Sum(x => x.Date >= thisQuarterStart ? x.Amount.Amount : 0m),
                LastQuarter = g.Sum(x => x.Date >= lastQuarterStart && x.Date <= lastQuarterEnd ? x.Amount.Amount : 0m),
                Last30 = g.Sum(x => x.Date >= last30Start ? x.Amount.Amount : 0m),
                Last60 = g.Sum(x => x.Date >= last60Start ? x.Amount.Amount : 0m),
                Last90 = g.Sum(x => x.Date >= last90Start ? x.Amount.Amount : 0m)
            })
            .ToListAsync(cancellationToken);

        // A category with no qualifying rows in either query never gets a key, so if both lists
        // are empty the result is an empty dictionary.
        var aggregates = new Dictionary<CategoryId, CategoryAmountAggregate>();

        // Parent rows come first, then split rows. Each query groups by category, so a category
        // appears at most twice here.
        foreach (var row in parentRows.Concat(splitRows))
        {
            // A hit means the category already came from the parent query and now appears again
            // among the split rows.
            if (aggregates.TryGetValue(row.CategoryId, out var existing))
            {
                // The with expression builds a new record from the existing one, and each field
                // adds the two sums. For example, a parent row with Count 3 and AllTime 100 plus a
                // split row with Count 2 and AllTime 40 gives Count 5 and AllTime 140.
                aggregates[row.CategoryId] = existing with
                {
                    TransactionCount = existing.TransactionCount + row.Count,
                    AllTime = existing.AllTime + row.AllTime,
                    YearToDate = existing.YearToDate + row.Ytd,
                    ThisMonth = existing.ThisMonth + row.ThisMonth,
                    LastMonth = existing.LastMonth + row.LastMonth,
                    ThisQuarter = existing.ThisQuarter + row.ThisQuarter,
                    LastQuarter = existing.LastQuarter + row.LastQuarter,
                    Last30Days = existing.Last30Days + row.Last30,
                    Last60Days = existing.Last60Days + row.Last60,
                    Last90Days = existing.Last90Days + row.Last90
                };
            }
            else
            {
                // On the first occurrence each row field maps one to one, with Ytd becoming
                // YearToDate and Last30 becoming Last30Days.
                aggregates[row.CategoryId] = new CategoryAmountAggregate
                {
                    TransactionCount = row.Count,
                    AllTime = row.AllTime,
                    YearToDate = row.Ytd,
                    ThisMonth = row.ThisMonth,
                    LastMonth = row.LastMonth,
                    ThisQuarter = row.ThisQuarter,
                    LastQuarter = row.LastQuarter,
                    Last30Days = row.Last30,
                    Last60Days = row.Last60,
                    Last90Days = row.Last90
                };
            }
        }

        // The dictionary is returned through the read-only interface, with one entry per category
        // seen in either query.
        return aggregates;
    }
}
