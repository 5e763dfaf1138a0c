namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// DTO for category spending data split by transaction type (deposits vs withdrawals)
/// </summary>
public record CategorySpendingByType
{
    /// <summary>
    /// The category ID
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// Total amount spent in this category (withdrawals)
    /// </summary>
    public decimal SpendingAmount { get; init; }

    /// <summary>
    /// Total income in this category (deposits)
    /// </summary>
    public decimal IncomeAmount { get; init; }
}
