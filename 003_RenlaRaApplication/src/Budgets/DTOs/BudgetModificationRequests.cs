namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Replaces name, description and active flag together, so every field should carry its intended
/// value.
/// </summary>
public record UpdateBudgetRequest
{
    public Guid BudgetId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public bool IsActive { get; init; }
}

public record AddBudgetCategoryRequest
{
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public bool AllowRollover { get; init; }
    /// <summary>
    /// Nullable so that leaving it unset differs from a threshold of zero percent.
    /// </summary>
    public int? AlertThresholdPercent { get; init; }
    public bool AlertOnExceed { get; init; }
    /// <summary>
    /// Optional per-month amounts keyed by month number, in the same form as
    /// SetMonthlyAmountsRequest; null means none are supplied.
    /// </summary>
    public Dictionary<int, decimal>? MonthlyAmounts { get; init; }
}

public record UpdateBudgetCategoryRequest
{
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    public decimal Amount { get; init; }
    public bool AllowRollover { get; init; }
    public int? AlertThresholdPercent { get; init; }
    public bool AlertOnExceed { get; init; }
    public Dictionary<int, decimal>? MonthlyAmounts { get; init; }
}

public record RemoveBudgetCategoryRequest
{
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
}

public record AdjustRolloverRequest
{
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    public decimal NewRolloverAmount { get; init; }
    public string? Reason { get; init; }
}

/// <summary>
/// Three ways to give amounts: UseUniformAmount with UniformAmount sets all twelve months alike;
/// otherwise MonthlyAmounts supplies month-keyed values, and a null dictionary leaves the existing
/// amounts in use.
/// </summary>
public record SetMonthlyAmountsRequest
{
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    
    /// <summary>
    /// Dictionary of month (1-12) to amount.
    /// </summary>
    public Dictionary<int, decimal>? MonthlyAmounts { get; init; }
    
    /// <summary>
    /// If true, applies the same amount to all 12 months.
    /// If false, uses the MonthlyAmounts dictionary or existing amounts.
    /// </summary>
    public bool UseUniformAmount { get; init; }
    
    /// <summary>
    /// The uniform amount to apply to all months (only used when UseUniformAmount is true).
    /// </summary>
    public decimal? UniformAmount { get; init; }
}
