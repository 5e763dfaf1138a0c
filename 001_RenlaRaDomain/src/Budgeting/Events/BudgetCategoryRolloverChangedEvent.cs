using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Fired when a budget category is modified to change its rollover setting
/// </summary>
public record BudgetCategoryRolloverChangedEvent(
    BudgetId BudgetId,
    BudgetCategoryId BudgetCategoryId,
    Guid CategoryId,
    bool AllowRollover
) : IDomainEvent
{
    /// <summary>
    /// Set once when the record is constructed, so it stamps creation time in UTC, not when
    /// handlers run.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
