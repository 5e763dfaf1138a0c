/*
 * Builds a twelve-month grid comparing budgeted with actual amounts for one budget, returning null
 * when no budget is found. The budget is resolved first, then the category hierarchy is loaded so
 * each budget line can be classed as income-like or spending. For each budget line and month,
 * actuals are fetched from the calculation service, but only for past and current months. They are
 * summed into row totals, per-month column totals and grand totals. Rows are then ordered with
 * income first.
 */
using System.Globalization;
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;

/// <summary>
/// Handler for retrieving the annual budget view with 12-month breakdown.
/// </summary>
public class GetAnnualBudgetViewQueryHandler : IRequestHandler<GetAnnualBudgetViewQuery, AnnualBudgetViewDto?>
{
    private readonly IBudgetRepository _budgetRepository;
    private readonly IBudgetCalculationService _calculationService;
    private readonly ICategoryRepository _categoryRepository;

    public GetAnnualBudgetViewQueryHandler(
        IBudgetRepository budgetRepository,
        IBudgetCalculationService calculationService,
        ICategoryRepository categoryRepository)
    {
        _budgetRepository = budgetRepository;
        _calculationService = calculationService;
        _categoryRepository = categoryRepository;
    }

    public async Task<AnnualBudgetViewDto?> Handle(GetAnnualBudgetViewQuery query, CancellationToken cancellationToken)
    {
        var today = DateTime.Today;
        var year = query.Year ?? today.Year;
        // For any year other than today's, currentMonth is 12, but isCurrentMonth below also
        // requires today's year, so past years show every month as past and future years show
        // every month as future.
        var currentMonth = year == today.Year ? today.Month : 12;

        // Get the budget
        Budget? budget;
        if (query.BudgetId.HasValue)
        {
            // A budget fetched by id is not checked against the year; the grid and the returned
            // Year use the query's year, or today's year when none is given.
            budget = await _budgetRepository.GetByIdWithCategoriesAsync(new BudgetId(query.BudgetId.Value), cancellationToken);
        }
        else
        {
            // Get active budget for the specified year
            var budgets = await _budgetRepository.GetByYearAsync(year, cancellationToken);
            // When the year has budgets but none is active, this yields null and the handler
            // returns null.
            budget = budgets.FirstOrDefault(b => b.IsActive);
        }

        if (budget == null)
        {
            return null;
        }

        // Get all categories for lookup
        var categories = await _categoryRepository.GetHierarchyAsync(includeHidden: true, cancellationToken);
        // ToDictionary throws if two categories share an id. It is keyed by category id so budget
        // lines can find their category's type.
        var categoryLookup = categories.ToDictionary(c => c.Id.Value);

        // Build the category rows
        var categoryRows = new List<AnnualBudgetCategoryRowDto>();
        // Slot month - 1 holds that month's column totals. Because the entries are records, the
        // loop replaces each one with a `with` copy rather than mutating it.
        var monthlyTotals = new MonthlyTotalDto[12];
        
        // Initialize monthly totals
        for (var m = 0; m < 12; m++)
        {
            monthlyTotals[m] = new MonthlyTotalDto
            {
                Month = m + 1,
                MonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(m + 1)
            };
        }

        decimal grandTotalBudget = 0;
        decimal grandTotalActual = 0;

        foreach (var category in budget.Categories)
        {
            var monthCells = new List<MonthlyBudgetCellDto>();
            decimal rowTotalBudget = 0;
            decimal rowTotalActual = 0;

            for (var month = 1; month <= 12; month++)
            {
                // Totals and status use the plain monthly amount; the rollover-inclusive effective
                // budget is only reported in the cell.
                var budgetAmount = category.GetAmountForMonth(month);
                var effectiveBudget = category.GetEffectiveBudget(month); // Includes rollover

                // Determine if this is a past month or current month
                var isPastMonth = year < today.Year || (year == today.Year && month < currentMonth);
                var isCurrentMonth = month == currentMonth && year == today.Year;

                // Get actual spending for this category/month (only for past/current months)
                decimal actual = 0;
                if (isPastMonth || isCurrentMonth)
                {
                    // A budget line whose category is missing from the lookup falls through to the
                    // spending branch.
                    if (categoryLookup.TryGetValue(category.CategoryId, out var cat) && cat.Type.IsIncomeLike())
                    {
                        actual = await _calculationService.GetIncomeAmountAsync(
                            category.CategoryId,
                            year,
                            month,
                            query.BusinessTypeFilter,
                            cancellationToken);
                    }
                    else
                    {
                        actual = await _calculationService.GetSpentAmountAsync(
                            category.CategoryId,
                            year,
                            month,
                            query.BusinessTypeFilter,
                            cancellationToken);
                    }
                }

                // Determine status
                var status = DetermineStatus(budgetAmount, actual, isPastMonth, isCurrentMonth);

                var monthCell = new MonthlyBudgetCellDto
                {
                    Month = month,
                    MonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month),
                    Budget = budgetAmount,
                    EffectiveBudget = effectiveBudget,
                    Actual = actual,
                    Status = status,
                    IsPastMonth = isPastMonth,
                    IsCurrentMonth = isCurrentMonth
                };

                monthCells.Add(monthCell);

                // Accumulate row totals
                rowTotalBudget += budgetAmount;
                // Future months add an actual of zero, so TotalActual reflects only past and
                // current months while TotalBudget covers all twelve.
                rowTotalActual += actual;

                // Accumulate monthly totals
                monthlyTotals[month - 1] = monthlyTotals[month - 1] with
                {
                    TotalBudget = monthlyTotals[month - 1].TotalBudget + budgetAmount,
                    TotalActual = monthlyTotals[month - 1].TotalActual + actual
                };
            }

            // This repeats the lookup from the month loop to set the row's income flag, which also
            // drives the sort below.
            var isIncome = categoryLookup.TryGetValue(category.CategoryId, out var catInfo) && catInfo.Type.IsIncomeLike();

            categoryRows.Add(new AnnualBudgetCategoryRowDto
            {
                BudgetCategoryId = category.Id.Value,
                CategoryId = category.CategoryId,
                CategoryName = category.CategoryName,
                IsIncome = isIncome,
                AllowRollover = category.AllowRollover,
                RolloverAmount = category.RolloverAmount,
                Months = monthCells,
                TotalBudget = rowTotalBudget,
                TotalActual = rowTotalActual
            });

            grandTotalBudget += rowTotalBudget;
            grandTotalActual += rowTotalActual;
        }

        // Sort categories (income first, then by name)
        var sortedCategories = categoryRows
            .OrderByDescending(c => c.IsIncome)
            .ThenBy(c => c.CategoryName)
            .ToList();

        // MonthlyTotals always has twelve entries, all zero when the budget has no categories.
        return new AnnualBudgetViewDto
        {
            BudgetId = budget.Id.Value,
            BudgetName = budget.Name,
            Year = year,
            CurrencyCode = budget.CurrencyCode,
            Categories = sortedCategories,
            MonthlyTotals = monthlyTotals.ToList(),
            GrandTotalBudget = grandTotalBudget,
            GrandTotalActual = grandTotalActual
        };
    }

    /// <summary>
    /// Determines the status of a budget cell based on budget vs actual.
    /// </summary>
    private static BudgetCellStatus DetermineStatus(decimal budget, decimal actual, bool isPastMonth, bool isCurrentMonth)
    {
        // For future months, return NoData (we don't show actuals)
        if (!isPastMonth && !isCurrentMonth)
        {
            // This is checked first, so a future cell is NoData whatever its amounts.
            return BudgetCellStatus.NoData;
        }

        // If no budget set but there's spending, it's over budget
        if (budget <= 0)
        {
            // A zero or negative budget is never used as a divisor. Any positive actual counts as
            // over budget, and otherwise the cell is NoData.
            return actual > 0 ? BudgetCellStatus.OverBudget : BudgetCellStatus.NoData;
        }

        // Worked example with a budget of 200: an actual of 190 gives 95 (OnTarget), 170 gives 85
        // (NearLimit), 150 gives 75 (UnderBudget) and 210 gives 105, which the first check below
        // marks OverBudget.
        var percent = (actual / budget) * 100;

        if (percent > 100)
        {
            return BudgetCellStatus.OverBudget;
        }
        if (percent >= 95 && percent <= 105)
        {
            return BudgetCellStatus.OnTarget;
        }
        if (percent >= 80)
        {
            return BudgetCellStatus.NearLimit;
        }
        return BudgetCellStatus.UnderBudget;
    }
}
