/*
 * Request with an optional budget identifier, year and month; each may be null.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record GetBudgetStatusRequest
{
    public Guid? BudgetId { get; init; }
    public int? Year { get; init; }
    public int? Month { get; init; }
}
