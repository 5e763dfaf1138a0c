using RenlaRa.Domain.Budgeting.ValueObjects;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Event published when a new budget is created.
/// </summary>
public record BudgetCreatedEvent(
    BudgetId BudgetId,
    string Name,
    int Year
) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC when the record is constructed, not when it is published.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
