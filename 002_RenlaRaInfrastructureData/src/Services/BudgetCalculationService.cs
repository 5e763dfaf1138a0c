using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Computes budget totals from the ledger. Transfers are always excluded. Every query counts only
/// Pending, Cleared and Reconciled statuses.
/// </summary>
public class BudgetCalculationService : IBudgetCalculationService
{
    private readonly RenlaRaDbContext _context;

    public BudgetCalculationService(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Matching is case-insensitive. A null or unparseable filter gives null, so the caller applies
    /// no business-type filter instead of failing.
    /// </summary>
    private static RenlaRa.Domain.Transactions.BusinessType? ParseBusinessTypeFilter(string? filter)
    {
        if (filter == null) return null;
        // TryParse also accepts numeric strings, so a value like "1" maps to whichever member has
        // that number.
        return Enum.TryParse<RenlaRa.Domain.Transactions.BusinessType>(filter, true, out var bt) ? bt : null;
    }

    public async Task<decimal> GetSpentAmountAsync(Guid categoryId, int year, int month, string? businessTypeFilter = null, CancellationToken cancellationToken = default)
    {
        // Month bounds are inclusive on both ends. The first of the month plus one month minus one
        // day is always the last day, whether that is the 28th, 29th, 30th or 31st.
        var startDate = new DateOnly(year, month, 1);
        // Month and year must form a valid date, so a month outside 1–12 throws here.
        var endDate = startDate.AddMonths(1).AddDays(-1);
        
        return await GetSpentAmountAsync(categoryId, startDate, endDate, businessTypeFilter, cancellationToken);
    }
    
    /// <summary>
    /// Both dates are inclusive. The result is the sum of direct category assignments and split
    /// allocations, reported as a positive amount.
    /// </summary>
    public async Task<decimal> GetSpentAmountAsync(Guid categoryId, DateOnly startDate, DateOnly endDate, string? businessTypeFilter = null, CancellationToken cancellationToken = default)
    {
        var catId = new CategoryId(categoryId);
        var btFilter = ParseBusinessTypeFilter(businessTypeFilter);

        // 1. Get expense transactions specifically assigned to this category and within date range
        var transactionQuery = _context.Transactions
            .Where(t => t.CategoryId == catId &&
                        t.Date >= startDate &&
                        t.Date <= endDate &&
                        t.TransferPairId == null && // Exclude transfers
                        t.Amount.Amount < 0 &&
                        (t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared));
        
        // Rows tagged Mixed count under either filter value, so they appear in both the business
        // and the personal totals.
        if (btFilter != null)
        {
            // The value is copied into a local so the query captures a plain value rather than the
            // nullable.
            var filterValue = btFilter.Value;
            transactionQuery = transactionQuery.Where(t => t.BusinessType == filterValue || t.BusinessType == RenlaRa.Domain.Transactions.BusinessType.Mixed);
        }
        
        var transactionTotal = await transactionQuery
            .SumAsync(t => -t.Amount.Amount, cancellationToken);

        // 2. Get expense split allocations assigned to this category and within date range
        var splitQuery = _context.TransactionSplits
            .Join(_context.Transactions,
                s => s.TransactionId,
                t => t.Id,
                (s, t) => new { s, t })
            .Where(x => x.s.CategoryId == catId &&
                        x.t.Date >= startDate &&
                        x.t.Date <= endDate &&
                        x.t.TransferPairId == null && // Exclude transfers
                        x.s.Amount.Amount < 0 &&
                        (x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .Select(x => new { SplitAmount = x.s.Amount.Amount, x.s.BusinessType });
        
        if (btFilter != null)
        {
            var filterValue = btFilter.Value;
            // Splits are filtered on their own business type, not the parent transaction's.
            splitQuery = splitQuery.Where(x => x.BusinessType == filterValue || x.BusinessType == RenlaRa.Domain.Transactions.BusinessType.Mixed);
        }
        
        var splitTotal = await splitQuery
            .SumAsync(x => -x.SplitAmount, cancellationToken);

        return transactionTotal + splitTotal;
    }

    /// <summary>
    /// Mirrors the spending calculation, with positive amounts and no negation. Only a whole
    /// calendar month is supported here.
    /// </summary>
    public async Task<decimal> GetIncomeAmountAsync(Guid categoryId, int year, int month, string? businessTypeFilter = null, CancellationToken cancellationToken = default)
    {
        var startDate = new DateOnly(year, month, 1);
        var endDate = startDate.AddMonths(1).AddDays(-1);
        var catId = new CategoryId(categoryId);
        var btFilter = ParseBusinessTypeFilter(businessTypeFilter);

        // 1. Get positive transactions specifically assigned to this category and within date range
        var transactionQuery = _context.Transactions
            .Where(t => t.CategoryId == catId &&
                        t.Date >= startDate &&
                        t.Date <= endDate &&
                        t.TransferPairId == null && // Exclude transfers
                        t.Amount.Amount > 0 &&
                        (t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared));
        
        if (btFilter != null)
        {
            var filterValue = btFilter.Value;
            transactionQuery = transactionQuery.Where(t => t.BusinessType == filterValue || t.BusinessType == RenlaRa.Domain.Transactions.BusinessType.Mixed);
        }
        
        var transactionTotal = await transactionQuery
            .SumAsync(t => t.Amount.Amount, cancellationToken);

        // 2. Get split incomes assigned to this category and within date range
        var splitQuery = _context.TransactionSplits
            .Join(_context.Transactions,
                s => s.TransactionId,
                t => t.Id,
                (s, t) => new { s, t })
            .Where(x => x.s.CategoryId == catId &&
                        x.t.Date >= startDate &&
                        x.t.Date <= endDate &&
                        x.t.TransferPairId == null && // Exclude transfers
                        x.s.Amount.Amount > 0 &&
                        (x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .Select(x => new { SplitAmount = x.s.Amount.Amount, x.s.BusinessType });
        
        if (btFilter != null)
        {
            var filterValue = btFilter.Value;
            splitQuery = splitQuery.Where(x => x.BusinessType == filterValue || x.BusinessType == RenlaRa.Domain.Transactions.BusinessType.Mixed);
        }
        
        var splitTotal = await splitQuery
            .SumAsync(x => x.SplitAmount, cancellationToken);

        return transactionTotal + splitTotal;
    }

    /// <summary>
    /// Returns one entry per category that has any direct or split activity in the month.
    /// Categories with no activity are absent, not zero. No business-type filter is applied.
    /// </summary>
    public async Task<IDictionary<Guid, CategorySpendingByType>> GetAllCategorySpendingAsync(int year, int month, CancellationToken cancellationToken = default)
    {
        var startDate = new DateOnly(year, month, 1);
        var endDate = startDate.AddMonths(1).AddDays(-1);

        // 1. Get all direct transaction assignments
        var transactionResults = await _context.Transactions
            .Where(t => t.CategoryId != null &&
                        t.Date >= startDate &&
                        t.Date <= endDate &&
                        t.TransferPairId == null && // Exclude transfers
                        (t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .GroupBy(t => t.CategoryId)
            .Select(g => new
            {
                CategoryId = g.Key,
                Spending = g.Sum(t => t.Amount.Amount < 0 ? -t.Amount.Amount : 0),
                Income = g.Sum(t => t.Amount.Amount > 0 ? t.Amount.Amount : 0)
            })
            .ToListAsync(cancellationToken);

        // 2. Get all split allocations
        var splitResults = await _context.TransactionSplits
            .Join(_context.Transactions,
                s => s.TransactionId,
                t => t.Id,
                (s, t) => new { s, t })
            .Where(x => x.s.CategoryId != null &&
                        x.t.Date >= startDate &&
                        x.t.Date <= endDate &&
                        x.t.TransferPairId == null && // Exclude transfers
                        (x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .GroupBy(x => x.s.CategoryId, x => x.s)
            .Select(g => new
            {
                CategoryId = g.Key,
                Spending = g.Sum(s => s.Amount.Amount < 0 ? -s.Amount.Amount : 0),
                Income = g.Sum(s => s.Amount.Amount > 0 ? s.Amount.Amount : 0)
            })
            .ToListAsync(cancellationToken);

        // 3. Merge the results
        var result = new Dictionary<Guid, CategorySpendingByType>();

        // A category can appear in both the direct and the split results. The second occurrence
        // adds to the first entry rather than replacing it.
        foreach (var item in transactionResults.Concat(splitResults))
        {
            // Value is non-null here because both queries filter out rows without a category.
            var catId = item.CategoryId.Value;
            if (result.TryGetValue(catId, out var existing))
            {
                // The with-expression builds a new record holding the running totals, and the
                // entry in the dictionary is replaced with it.
                result[catId] = existing with 
                { 
                    SpendingAmount = existing.SpendingAmount + item.Spending,
                    IncomeAmount = existing.IncomeAmount + item.Income
                };
            }
            else
            {
                result[catId] = new CategorySpendingByType
                {
                    CategoryId = catId,
                    SpendingAmount = item.Spending,
                    IncomeAmount = item.Income
                };
            }
        }

        return result;
    }

    public async Task<decimal> GetProjectedSpendingAsync(Guid categoryId, int year, int month, CancellationToken cancellationToken = default)
    {
        // For past months (fully completed), no projection needed - return actual spending
        // Current month: project based on daily average
        // Future months: use a 3-month average
        
        var today = DateTime.Today;
        // DateTime.Today uses the server's local clock, so which month counts as current follows
        // the host time zone.
        var isCurrentMonth = year == today.Year && month == today.Month;
        var isFutureMonth = year > today.Year || (year == today.Year && month > today.Month);
        
        // For future months, return average monthly spending over 3 months
        if (isFutureMonth)
        {
            // Any future month uses the same figure: total spending in the three months before the
            // target year began, or before the current month if that is earlier, divided by three.
            return await GetAverageMonthlySpendingAsync(categoryId, year, cancellationToken);
        }
        
        // For past months, return actual spending (no projection)
        var actualSpending = await GetSpentAmountAsync(categoryId, year, month, null, cancellationToken);
        var isPastMonth = year < today.Year || (year == today.Year && month < today.Month);
        
        if (isPastMonth)
        {
            return actualSpending;
        }
        
        // For current month, project based on daily average
        var daysInMonth = DateTime.DaysInMonth(year, month);
        // Days elapsed include today. For example, 300 spent by day 10 of a 30-day month gives 30
        // per day, projected to 900.
        var daysPassed = today.Day;
        
        if (daysPassed == 0)
            return 0;

        // Decimal division keeps fractional daily averages, so a projection can be a non-whole
        // amount.
        var dailyAverage = actualSpending / daysPassed;
        return dailyAverage * daysInMonth;
    }
    
    /// <summary>
    /// For a target year Y, the window runs from the previous October 1 through December 31 of Y-1,
    /// inclusive, or covers the three whole months before the current month when that ends earlier.
    /// That spending is divided by 3 to give a monthly figure.
    /// </summary>
    private async Task<decimal> GetAverageMonthlySpendingAsync(Guid categoryId, int year, CancellationToken cancellationToken)
    {
        // Get spending for the 3 months before the start of the given year, or before the current
        // month if that comes first
        var averageMonths = 3;
        var yearStart = new DateOnly(year, 1, 1);
        var today = DateTime.Today;
        var currentMonthStart = new DateOnly(today.Year, today.Month, 1);
        var endDate = yearStart < currentMonthStart ? yearStart : currentMonthStart;
        var startDate = endDate.AddMonths(-averageMonths);
        
        // The end bound steps back one day so that the end date itself is not included.
        var totalSpending = await GetSpentAmountAsync(categoryId, startDate, endDate.AddDays(-1), null, cancellationToken);
        
        // The divisor is always three, even if the category had no spending in some of those
        // months.
        return totalSpending / averageMonths;
    }

    /// <summary>
    /// Lists each positive entry in the month. Whole transactions and split portions are reported
    /// separately, each with its own category.
    /// </summary>
    public async Task<IReadOnlyList<IncomeTransactionInfo>> GetMonthlyIncomeTransactionsAsync(int year, int month, CancellationToken cancellationToken = default)
    {
        var startDate = new DateOnly(year, month, 1);
        var endDate = startDate.AddMonths(1).AddDays(-1);

        // Get all income transactions (positive amounts) within the specified month
        // Exclude transfer pairs to avoid double counting
        var incomeTransactions = await _context.Transactions
            .Where(t => t.Date >= startDate &&
                        t.Date <= endDate &&
                        t.TransferPairId == null &&
                        t.Amount.Amount > 0 &&
                        // Only unsplit transactions
                        !t.Splits.Any() &&
                        (t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .Select(t => new IncomeTransactionInfo(
                t.Date,
                t.Amount.Amount,
                t.PayeeDisplayName ?? t.PayeeOriginalName ?? "Unknown",
                t.CategoryId != null ? t.CategoryId.Value : null,
                null
            ))
            .ToListAsync(cancellationToken);

        // Also include positive split portions of transactions
        // Exclude transfer pairs to avoid double counting
        var splitIncomeTransactions = await _context.TransactionSplits
            .Join(_context.Transactions,
                s => s.TransactionId,
                t => t.Id,
                (s, t) => new { s, t })
            .Where(x => x.t.Date >= startDate &&
                        x.t.Date <= endDate &&
                        x.t.TransferPairId == null &&
                        x.s.Amount.Amount > 0 &&
                        (x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Pending ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Reconciled ||
                         x.t.Status == RenlaRa.Domain.Transactions.TransactionStatus.Cleared))
            .Select(x => new IncomeTransactionInfo(
                x.t.Date,
                x.s.Amount.Amount,
                x.t.PayeeDisplayName ?? x.t.PayeeOriginalName ?? "Unknown",
                x.s.CategoryId != null ? x.s.CategoryId.Value : null,
                null
            ))
            .ToListAsync(cancellationToken);

        // Direct entries come first, followed by split entries. No sorting is applied.
        return incomeTransactions.Concat(splitIncomeTransactions).ToList();
    }
}
