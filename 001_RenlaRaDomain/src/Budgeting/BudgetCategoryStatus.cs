using RenlaRa.Domain.Categorization;

namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Status of a single budget category.
///
/// EffectiveBudget = BudgetedAmount + RolloverAmount
/// - BudgetedAmount: Base budget for the month (proportional)
/// - RolloverAmount: Unspent amount rolled from previous month
/// </summary>
public record BudgetCategoryStatus
{
    public BudgetCategoryId BudgetCategoryId { get; init; }
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public decimal BudgetedAmount { get; init; }
    public decimal EffectiveBudget { get; init; }  // BudgetedAmount + RolloverAmount
    public decimal SpentAmount { get; init; }
    /// <summary>
    /// Goes negative once spending passes the effective budget, rollover included.
    /// </summary>
    public decimal RemainingAmount => EffectiveBudget - SpentAmount;
    public decimal PercentageSpent => EffectiveBudget > 0
        ? Math.Round((SpentAmount / EffectiveBudget) * 100, 1)
        : 0;
    public bool AllowRollover { get; init; }
    public decimal RolloverAmount { get; init; }
    /// <summary>
    /// Spending exactly equal to the effective budget is not over budget.
    /// </summary>
    public bool IsOverBudget => SpentAmount > EffectiveBudget;
    public decimal? AlertThreshold { get; init; }
    /// <summary>
    /// AlertThreshold is a fraction compared against a percentage, e.g. 0.8 triggers at 80.0
    /// percent spent; rounding to one decimal means 79.96 counts as 80.0.
    /// </summary>
    public bool IsAlertThresholdReached => AlertThreshold.HasValue
        && PercentageSpent >= (AlertThreshold.Value * 100);
}
