using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;

/// <summary>
/// Query to get the annual budget view, optionally filtered by business type.
/// </summary>
public record GetAnnualBudgetViewQuery(
    Guid? BudgetId = null,
    int? Year = null,
    string? BusinessTypeFilter = null) : IQuery<AnnualBudgetViewDto>;
