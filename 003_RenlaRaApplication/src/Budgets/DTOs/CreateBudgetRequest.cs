namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Request to create a new annual budget.
/// </summary>
public record CreateBudgetRequest
{
    public string Name { get; init; } = string.Empty;
    public int Year { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// Defaults to USD when the caller omits a currency.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";

    /// <summary>
    /// Optional: Copy categories and amounts from an existing budget.
    /// </summary>
    public Guid? CopyFromBudgetId { get; init; }

    /// <summary>
    /// Whether to copy rollover settings from the source budget.
    /// </summary>
    public bool CopyRollover { get; init; }
}
