/*
 * Immutable record announcing that a bill reminder was resumed, with its next due date.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillReminderResumedEvent(
    BillReminderId BillReminderId,
    DateOnly NextDueDate) : IDomainEvent
{
    /// <summary>
    /// Different stamps make otherwise identical events unequal.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
