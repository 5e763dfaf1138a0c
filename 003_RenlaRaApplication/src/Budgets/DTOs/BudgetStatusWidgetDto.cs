namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Dashboard widget showing overall budget status with alerts for approaching/over budget.
/// </summary>
public record BudgetStatusWidgetDto
{
    public Guid BudgetId { get; init; }
    public string BudgetName { get; init; } = string.Empty;
    public string MonthName { get; init; } = string.Empty;
    public int Year { get; init; }

    /// <summary>Total budgeted amount for the month.</summary>
    public decimal TotalBudget { get; init; }

    /// <summary>Total actual spending for the month.</summary>
    public decimal TotalSpent { get; init; }

    /// <summary>Remaining budget (Budget - Spent). Negative means over budget.</summary>
    public decimal Remaining => TotalBudget - TotalSpent;

    /// <summary>Percentage of budget spent (0-100+).</summary>
    public decimal PercentageSpent
    {
        get
        {
            // A zero or negative budget reports 0 rather than dividing by zero, so an empty month
            // shows 0% even when spending exists.
            if (TotalBudget <= 0) return 0;
            // Rounded to one decimal place and not capped, e.g. 1234.56 spent of 1000 gives 123.5.
            return Math.Round((TotalSpent / TotalBudget) * 100, 1);
        }
    }

    /// <summary>Number of days remaining in the month.</summary>
    public int DaysRemaining { get; init; }

    /// <summary>Categories that are approaching their budget limit (≥ threshold but not over).</summary>
    public IReadOnlyList<BudgetCategoryStatusDto> ApproachingLimit { get; init; } = Array.Empty<BudgetCategoryStatusDto>();

    /// <summary>Categories that are over budget.</summary>
    public IReadOnlyList<BudgetCategoryStatusDto> OverBudget { get; init; } = Array.Empty<BudgetCategoryStatusDto>();
}

/// <summary>
/// Every figure here is derived from Budget and Spent, so a zero-budget category with spending
/// reports 0% yet IsOverBudget true.
/// </summary>
public record BudgetCategoryStatusDto
{
    public string CategoryName { get; init; } = string.Empty;
    public Guid CategoryId { get; init; }
    public decimal Budget { get; init; }
    public decimal Spent { get; init; }
    public decimal Remaining => Budget - Spent;
    /// <summary>
    /// Same zero-budget guard as the widget, e.g. 45 spent of 60 gives 75.0, and 45 spent of 0
    /// gives 0.
    /// </summary>
    public decimal PercentageSpent => Budget > 0 ? Math.Round((Spent / Budget) * 100, 1) : 0;

    /// <summary>Amount over budget (positive) or zero if under budget.</summary>
    public decimal OverAmount => Spent > Budget ? Spent - Budget : 0;

    /// <summary>
    /// Spending exactly equal to the budget is not over, so OverAmount is then zero as well.
    /// </summary>
    public bool IsOverBudget => Spent > Budget;
}

/// <summary>
/// Budget alert/notification for a user.
/// </summary>
public record BudgetAlertDto
{
    public Guid Id { get; init; }
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    /// <summary>
    /// PercentageSpent below is stored rather than computed, so it can differ from SpentAmount
    /// divided by BudgetAmount.
    /// </summary>
    public BudgetAlertType AlertType { get; init; }

    /// <summary>Budgeted amount for this category.</summary>
    public decimal BudgetAmount { get; init; }

    /// <summary>Actual spent amount.</summary>
    public decimal SpentAmount { get; init; }

    /// <summary>Remaining amount (BudgetAmount - SpentAmount). Negative = over budget.</summary>
    public decimal RemainingAmount => BudgetAmount - SpentAmount;

    /// <summary>Percentage of budget spent.</summary>
    public decimal PercentageSpent { get; init; }

    /// <summary>The configured threshold percentage that triggered this alert.</summary>
    public decimal ThresholdPercent { get; init; }

    public string MonthName { get; init; } = string.Empty;
    public DateTime CreatedAt { get; init; }

    /// <summary>Whether user has dismissed this alert.</summary>
    public bool IsDismissed { get; init; }
}
