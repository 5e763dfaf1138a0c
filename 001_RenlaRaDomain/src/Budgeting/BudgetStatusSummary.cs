/*
 * Carries one budget month's totals and derives the remaining amount and percentage spent from
 * them, alongside category lists that default to empty arrays.
 */
namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Summary of budget status for a particular budget/month.
/// </summary>
public record BudgetStatusSummary
{
    public BudgetId BudgetId { get; init; }
    public string BudgetName { get; init; } = string.Empty;
    public int Year { get; init; }
    public int Month { get; init; }
    public decimal TotalBudgeted { get; init; }
    public decimal TotalSpent { get; init; }
    /// <summary>
    /// Goes negative when overspent: 500 budgeted and 620 spent gives -120.
    /// </summary>
    public decimal TotalRemaining => TotalBudgeted - TotalSpent;
    /// <summary>
    /// Yields 0 when nothing positive is budgeted, avoiding division by zero; 250 spent of 1000
    /// gives 25.0.
    /// </summary>
    public decimal PercentageSpent => TotalBudgeted > 0
        ? Math.Round((TotalSpent / TotalBudgeted) * 100, 1)
        : 0;
    public int DaysRemaining { get; init; }
    public IReadOnlyList<BudgetCategoryStatus> ApproachingLimit { get; init; } = Array.Empty<BudgetCategoryStatus>();
    public IReadOnlyList<BudgetCategoryStatus> OverBudget { get; init; } = Array.Empty<BudgetCategoryStatus>();
    public IReadOnlyList<BudgetCategoryStatus> Categories { get; init; } = Array.Empty<BudgetCategoryStatus>();
}
