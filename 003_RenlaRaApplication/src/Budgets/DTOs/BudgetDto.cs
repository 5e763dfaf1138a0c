/*
 * Defines the immutable records in which a budget and its per-category allocations leave the
 * application layer. A budget record holds its category records as a read-only list alongside
 * summary figures. Each category record points back to its budget through BudgetId and to a
 * category through CategoryId.
 */
namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Data transfer object for Budget.
/// </summary>
public record BudgetDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Year { get; init; }
    public string? Description { get; init; }
    public bool IsActive { get; init; }
    public string CurrencyCode { get; init; } = "USD";
    public int CategoryCount { get; init; }
    public decimal TotalAnnualBudget { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a record built without categories holds an empty list rather
    /// than null.
    /// </summary>
    public IReadOnlyList<BudgetCategoryDto> Categories { get; init; } = Array.Empty<BudgetCategoryDto>();
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}

/// <summary>
/// Data transfer object for BudgetCategory.
/// </summary>
public record BudgetCategoryDto
{
    public Guid Id { get; init; }
    public Guid BudgetId { get; init; }
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public string CurrencyCode { get; init; } = "USD";
    public bool AllowRollover { get; init; }
    public decimal RolloverAmount { get; init; }
    public decimal? AlertThreshold { get; init; }
    /// <summary>
    /// Turns the fractional threshold into a whole percentage by truncation, so 0.855 gives 85. It
    /// is null when no threshold is set.
    /// </summary>
    public int? AlertThresholdPercent => AlertThreshold.HasValue ? (int)(AlertThreshold.Value * 100) : null;
    public bool AlertOnExceed { get; init; }
    public bool HasVariableMonthlyAmounts { get; init; }
    public IReadOnlyDictionary<int, decimal> MonthlyAmounts { get; init; } = new Dictionary<int, decimal>();
    public decimal AnnualTotal { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
