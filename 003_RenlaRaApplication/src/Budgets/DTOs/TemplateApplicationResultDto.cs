/*
 * Immutable result pairing a budget template with a monthly income, its calculated items, and
 * budgeted and remaining totals.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record TemplateApplicationResultDto
{
    public BudgetTemplateDto Template { get; init; } = null!;
    public decimal MonthlyIncome { get; init; }
    public IReadOnlyList<CalculatedBudgetItemDto> Items { get; init; } = [];
    public decimal TotalBudgeted { get; init; }
    public decimal Remaining { get; init; }
}
