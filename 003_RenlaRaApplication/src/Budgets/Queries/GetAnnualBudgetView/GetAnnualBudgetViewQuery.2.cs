using MediatR;
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;

/// <summary>
/// Query to get the annual budget view (12-month grid) for P&amp;L Statement and Budget Statement reports.
/// </summary>
public record GetAnnualBudgetViewQuery : IRequest<AnnualBudgetViewDto?>
{
    /// <summary>
    /// The budget ID to retrieve. If not specified, uses the active budget for the year.
    /// </summary>
    public Guid? BudgetId { get; init; }

    /// <summary>
    /// The year to view. Defaults to current year.
    /// </summary>
    public int? Year { get; init; }

    /// <summary>
    /// Include only specific business types. Null means all.
    /// </summary>
    public List<string>? BusinessTypeFilter { get; init; }
}
