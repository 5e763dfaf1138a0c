/*
 * Loads budgets and stages their changes through the injected context, and builds one month's
 * status for a budget. Plain lookups do not Include the category lines; the WithCategories methods
 * and GetActiveForCurrentYearAsync do. GetBudgetStatusAsync loads a budget with its lines and asks
 * BudgetCalculationService for each line's spending in that month. It then totals the results and
 * splits out the over-budget and near-limit lines. Lists sort newest year first and then by name,
 * except GetByYearAsync, which sorts by name only.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Infrastructure.Data.Services;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Budgets over the context; a budget's category lines load with it where the method says so.
/// </summary>
public class BudgetRepository : IBudgetRepository
{
    private readonly RenlaRaDbContext _context;

    public BudgetRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Categories is not Included, so callers that need the lines use GetByIdWithCategoriesAsync.
    /// </summary>
    public async Task<Budget?> GetByIdAsync(BudgetId id, CancellationToken cancellationToken = default)
        => await _context.Budgets.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);

    public async Task<Budget?> GetByIdWithCategoriesAsync(BudgetId id, CancellationToken cancellationToken = default)
        => await _context.Budgets.Include(b => b.Categories).FirstOrDefaultAsync(b => b.Id == id, cancellationToken);

    public async Task AddAsync(Budget budget, CancellationToken cancellationToken = default)
        => await _context.Budgets.AddAsync(budget, cancellationToken);

    public Task UpdateAsync(Budget budget, CancellationToken cancellationToken = default)
    {
        // Only a detached budget is attached with Update; a tracked one already has its changes
        // recorded.
        if (_context.Entry(budget).State == EntityState.Detached)
            _context.Budgets.Update(budget);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Budget budget, CancellationToken cancellationToken = default)
    {
        _context.Budgets.Remove(budget);
        return Task.CompletedTask;
    }

    public async Task<IReadOnlyList<Budget>> GetAllAsync(CancellationToken cancellationToken = default)
        => await _context.Budgets.OrderByDescending(b => b.Year).ThenBy(b => b.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Budget>> GetByYearAsync(int year, CancellationToken cancellationToken = default)
        => await _context.Budgets.Where(b => b.Year == year).OrderBy(b => b.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Budget>> GetActiveAsync(CancellationToken cancellationToken = default)
        => await _context.Budgets.Where(b => b.IsActive).OrderByDescending(b => b.Year).ThenBy(b => b.Name).ToListAsync(cancellationToken);

    /// <summary>
    /// Uses the local clock, so the year changes at local midnight at year end.
    /// </summary>
    public async Task<Budget?> GetActiveForCurrentYearAsync(CancellationToken cancellationToken = default)
    {
        var year = DateTime.Today.Year;
        // No ordering is applied, so if several active budgets share the year, whichever row the
        // database returns first is used.
        return await _context.Budgets
            .Include(b => b.Categories)
            .FirstOrDefaultAsync(b => b.IsActive && b.Year == year, cancellationToken);
    }

    public async Task<IReadOnlyList<Budget>> GetAllWithCategoriesAsync(CancellationToken cancellationToken = default)
        => await _context.Budgets.Include(b => b.Categories).OrderByDescending(b => b.Year).ThenBy(b => b.Name).ToListAsync(cancellationToken);

    /// <summary>
    /// Searches lines across every budget, not just one, for the given category.
    /// </summary>
    public async Task<IReadOnlyList<BudgetCategory>> GetBudgetCategoriesByCategoryIdAsync(Guid categoryId, CancellationToken cancellationToken = default)
        => await _context.BudgetCategories.Where(c => c.CategoryId == categoryId).ToListAsync(cancellationToken);

    public async Task<bool> ExistsAsync(BudgetId id, CancellationToken cancellationToken = default)
        => await _context.Budgets.AnyAsync(b => b.Id == id, cancellationToken);

    public async Task<bool> ExistsForYearAsync(int year, CancellationToken cancellationToken = default)
        => await _context.Budgets.AnyAsync(b => b.Year == year, cancellationToken);

    /// <summary>
    /// The name is compared case-insensitively, and only within the given year.
    /// </summary>
    public async Task<bool> ExistsByNameAndYearAsync(string name, int year, CancellationToken cancellationToken = default)
        => await _context.Budgets.AnyAsync(b => b.Year == year && b.Name.ToLower() == name.ToLower(), cancellationToken);

    /// <summary>
    /// The budget's standing for one month of its year: each category line's effective budget
    /// against what was spent in it that month (through the budget calculation service), and the
    /// lines at their alert threshold or over budget. Null when the budget does not exist.
    /// </summary>
    public async Task<BudgetStatusSummary?> GetBudgetStatusAsync(BudgetId budgetId, int month, CancellationToken cancellationToken = default)
    {
        // The loop below needs the lines, so the Include variant is used.
        var budget = await GetByIdWithCategoriesAsync(budgetId, cancellationToken);
        if (budget is null)
            return null;

        // Built over the same context, so its spending queries run on this context's connection
        // and tracked state.
        var calculator = new BudgetCalculationService(_context);
        var statuses = new List<BudgetCategoryStatus>();
        // Awaited one line at a time, since a single DbContext cannot run queries concurrently. A
        // budget with no lines gives zero totals and empty lists.
        foreach (var line in budget.Categories)
        {
            var spent = await calculator.GetSpentAmountAsync(line.CategoryId, budget.Year, month, null, cancellationToken);
            statuses.Add(new BudgetCategoryStatus
            {
                BudgetCategoryId = line.Id,
                CategoryId = line.CategoryId,
                CategoryName = line.CategoryName,
                BudgetedAmount = line.GetAmountForMonth(month),
                EffectiveBudget = line.GetEffectiveBudget(month),
                SpentAmount = spent,
                AllowRollover = line.AllowRollover,
                RolloverAmount = line.RolloverAmount,
                AlertThreshold = line.AlertThreshold
            });
        }

        // A month outside 1 to 12 makes DaysInMonth or this constructor throw
        // ArgumentOutOfRangeException.
        var monthEnd = new DateTime(budget.Year, month, DateTime.DaysInMonth(budget.Year, month));
        // Today counts as a remaining day. For a 30-day month with today the 28th: (30 - 28) + 1 =
        // 3. On the last day the result is 0 + 1 = 1. Once the month has passed the difference is
        // negative and Max clamps it to 0.
        var daysRemaining = Math.Max(0, (monthEnd.Date - DateTime.Today).Days + (DateTime.Today <= monthEnd ? 1 : 0));
        // A month that has not started gets all its days, for example 31 for a future 31-day
        // month. Otherwise the formula above would count from today across the months in between.
        if (DateTime.Today < new DateTime(budget.Year, month, 1))
            daysRemaining = DateTime.DaysInMonth(budget.Year, month);

        // TotalBudgeted sums EffectiveBudget, not BudgetedAmount. ApproachingLimit leaves out
        // over-budget lines, so a line appears in at most one of the two lists.
        return new BudgetStatusSummary
        {
            BudgetId = budget.Id,
            BudgetName = budget.Name,
            Year = budget.Year,
            Month = month,
            TotalBudgeted = statuses.Sum(s => s.EffectiveBudget),
            TotalSpent = statuses.Sum(s => s.SpentAmount),
            DaysRemaining = daysRemaining,
            Categories = statuses,
            OverBudget = statuses.Where(s => s.IsOverBudget).ToList(),
            ApproachingLimit = statuses.Where(s => !s.IsOverBudget && s.IsAlertThresholdReached).ToList()
        };
    }
}
