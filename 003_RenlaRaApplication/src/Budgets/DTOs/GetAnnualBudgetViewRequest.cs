/*
 * Request with an optional budget identifier and year; either may be null.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record GetAnnualBudgetViewRequest
{
    public Guid? BudgetId { get; init; }
    public int? Year { get; init; }
}
