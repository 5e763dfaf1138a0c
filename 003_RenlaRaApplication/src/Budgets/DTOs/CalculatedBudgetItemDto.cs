namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Represents a calculated budget item with suggested amount
/// </summary>
public record CalculatedBudgetItemDto
{
    /// <summary>
    /// The pattern of the category (e.g., "Allowance", "Rent")
    /// </summary>
    public string CategoryPattern { get; init; } = string.Empty;

    /// <summary>
    /// The matched category ID if this pattern matched an existing category
    /// </summary>
    public Guid? MatchedCategoryId { get; init; }

    /// <summary>
    /// The matched category name if this pattern matched an existing category
    /// </summary>
    public string? MatchedCategoryName { get; init; }

    /// <summary>
    /// The group name from the budget template
    /// </summary>
    public string GroupName { get; init; } = string.Empty;

    /// <summary>
    /// The calculated budget amount (positive value)
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// The percentage this item represents of total income
    /// </summary>
    public decimal PercentageOfIncome { get; init; }

    /// <summary>
    /// Whether this item matched an actual category in the database
    /// </summary>
    public bool IsMatched => MatchedCategoryId.HasValue;

    /// <summary>
    /// The adjusted amount that can be edited by the user (for modeling)
    /// </summary>
    public decimal AdjustedAmount { get; init; }
}
