/*
 * Immutable record announcing a bill reminder change, naming the changed property as a string.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillReminderUpdatedEvent(
    BillReminderId BillReminderId,
    string PropertyName) : IDomainEvent
{
    /// <summary>
    /// Captured in UTC when the record is created.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
