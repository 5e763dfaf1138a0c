/*
 * Requests one month's budget status; omitted values default to today's date or the year's active
 * budget.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetBudgetStatus;

public record GetBudgetStatusQuery(
    Guid? BudgetId = null,
    int? Year = null,
    int? Month = null) : IQuery<BudgetStatusWidgetDto>;
