/*
 * Builds a one-month status summary for a budget by measuring each budgeted category against its
 * effective amount for that month and sorting categories into over-budget and approaching-limit
 * lists. The category hierarchy is loaded once before the loop, so each budget line can be checked
 * for an income-like type without another repository call. The budget calculation service then
 * supplies either income received or amount spent, and both feed the same totals and percentages.
 */
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Budgets.Queries.GetBudgetStatus;

public class GetBudgetStatusQueryHandler : IRequestHandler<GetBudgetStatusQuery, BudgetStatusWidgetDto?>
{
    private readonly IBudgetRepository _budgetRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IBudgetCalculationService _calculationService;

    public GetBudgetStatusQueryHandler(
        IBudgetRepository budgetRepository,
        ICategoryRepository categoryRepository,
        IBudgetCalculationService calculationService)
    {
        _budgetRepository = budgetRepository;
        _categoryRepository = categoryRepository;
        _calculationService = calculationService;
    }

    public async Task<BudgetStatusWidgetDto?> Handle(GetBudgetStatusQuery query, CancellationToken cancellationToken)
    {
        // Year and month default to today's; Month must be 1 to 12, or DaysInMonth and the
        // DateTime constructor below throw.
        var today = DateTime.Today;
        var year = query.Year ?? today.Year;
        var month = query.Month ?? today.Month;

        // Get budget
        Budget? budget;
        if (query.BudgetId.HasValue)
        {
            budget = await _budgetRepository.GetByIdWithCategoriesAsync(
                new BudgetId(query.BudgetId.Value), cancellationToken);
        }
        else
        {
            // Without an id, the first active budget for the year is used; if none is active the
            // handler returns null.
            var budgets = await _budgetRepository.GetByYearAsync(year, cancellationToken);
            budget = budgets.FirstOrDefault(b => b.IsActive);
        }

        if (budget is null)
        {
            return null;
        }

        // Pre-load categories to distinguish income categories
        var allCategories = await _categoryRepository.GetHierarchyAsync(includeHidden: true, cancellationToken);
        // ToDictionary throws if two categories share an id; includeHidden keeps hidden categories
        // in the lookup so their type is still known.
        var categoryLookup = allCategories.ToDictionary(c => c.Id.Value);

        // Calculate spending for each category
        var categoryStatuses = new List<BudgetCategoryStatusDto>();
        var approaching = new List<BudgetCategoryStatusDto>();
        var over = new List<BudgetCategoryStatusDto>();

        decimal totalBudget = 0;
        decimal totalSpent = 0;

        foreach (var category in budget.Categories)
        {
            var budgetAmount = category.GetEffectiveBudget(month);

            decimal spent;
            // Categories missing from the lookup fall to the spending branch; for income-like
            // ones, Spent holds the income received.
            if (categoryLookup.TryGetValue(category.CategoryId, out var cat) && cat.Type.IsIncomeLike())
            {
                spent = await _calculationService.GetIncomeAmountAsync(
                    category.CategoryId, year, month, null, cancellationToken);
            }
            else
            {
                spent = await _calculationService.GetSpentAmountAsync(
                    category.CategoryId, year, month, null, cancellationToken);
            }

            totalBudget += budgetAmount;
            totalSpent += spent;

            var status = new BudgetCategoryStatusDto
            {
                CategoryName = category.CategoryName,
                CategoryId = category.CategoryId,
                Budget = budgetAmount,
                Spent = spent
            };

            categoryStatuses.Add(status);

            // Classify into buckets
            if (status.IsOverBudget)
            {
                over.Add(status);
            }
            else if (category.AlertThreshold.HasValue &&
                     status.PercentageSpent >= category.AlertThreshold.Value * 100)
            {
                approaching.Add(status);
            }
            else if (!category.AlertThreshold.HasValue && status.PercentageSpent >= 80) // Default 80% threshold
            {
                approaching.Add(status);
            }
        }

        // Calculate days remaining
        var daysInMonth = DateTime.DaysInMonth(year, month);
        // Only the current month counts from today; any other month counts as finished, so
        // daysRemaining is 0. Example: a 30-day month on day 12 leaves 18 days.
        var currentDay = year == today.Year && month == today.Month ? today.Day : daysInMonth;
        var daysRemaining = Math.Max(0, daysInMonth - currentDay);

        // The month name is formatted with the current culture.
        var monthName = new DateTime(year, month, 1).ToString("MMMM");

        return new BudgetStatusWidgetDto
        {
            BudgetId = budget.Id.Value,
            BudgetName = budget.Name,
            MonthName = monthName,
            Year = year,
            TotalBudget = totalBudget,
            TotalSpent = totalSpent,
            DaysRemaining = daysRemaining,
            ApproachingLimit = approaching.OrderByDescending(c => c.PercentageSpent).ToList(),
            OverBudget = over.OrderByDescending(c => c.OverAmount).ToList()
        };
    }
}
