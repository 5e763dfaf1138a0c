using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Fired when spending in a budget category exceeds its allocated budget
/// </summary>
public record BudgetCategoryExceededEvent(
    BudgetId BudgetId,
    BudgetCategoryId BudgetCategoryId,
    Guid CategoryId,
    string CategoryName,
    decimal BudgetAmount,
    decimal SpentAmount,
    decimal OverAmount
) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC at construction, so it reflects when the overspend was detected, not when it
    /// was handled.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
