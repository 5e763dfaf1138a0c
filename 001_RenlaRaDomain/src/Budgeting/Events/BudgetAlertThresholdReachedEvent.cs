using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Fired when spending reaches a warning threshold (e.g., 80%) before exceeding the budget
/// </summary>
public record BudgetAlertThresholdReachedEvent(
    BudgetId BudgetId,
    BudgetCategoryId BudgetCategoryId,
    Guid CategoryId,
    string CategoryName,
    decimal BudgetAmount,
    decimal SpentAmount,
    decimal Percentage,
    decimal ThresholdPercentage
) : IDomainEvent
{
    /// <summary>
    /// Timestamp is taken in UTC when the event object is built, independent of the spending data
    /// it carries.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
