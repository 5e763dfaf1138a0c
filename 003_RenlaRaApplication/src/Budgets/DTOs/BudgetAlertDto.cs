namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Alert for budget threshold breach or approaching limit
/// </summary>
public record BudgetAlertDto(
    Guid BudgetId,
    string CategoryName,
    BudgetAlertType Type,
    decimal ThresholdPercent,
    decimal CurrentPercent,
    decimal Limit,
    decimal Spent,
    string Message);
