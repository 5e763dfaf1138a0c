using RenlaRa.Domain.Budgeting.ValueObjects;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Event published when a budget is renamed.
/// </summary>
public record BudgetRenamedEvent(
    BudgetId BudgetId,
    string OldName,
    string NewName
) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC when the record is constructed, not when it is published.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
