/*
 * Immutable record announcing that a bill reminder was deleted, carrying its payee.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillReminderDeletedEvent(
    BillReminderId BillReminderId,
    string Payee) : IDomainEvent
{
    /// <summary>
    /// Taken in UTC when the event is built.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
