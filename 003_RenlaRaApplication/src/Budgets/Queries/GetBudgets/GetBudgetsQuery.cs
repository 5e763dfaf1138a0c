using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetBudgets;

/// <summary>
/// Query to retrieve budgets.
/// </summary>
/// <param name="Year">Optional filter by year.</param>
/// <param name="ActiveOnly">If true, return only currently active budgets.</param>
public record GetBudgetsQuery(
    int? Year = null,
    bool ActiveOnly = false) : IQuery<IReadOnlyList<BudgetDto>>;
