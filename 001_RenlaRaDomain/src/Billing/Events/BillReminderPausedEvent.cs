/*
 * Immutable record announcing that a bill reminder was paused.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillReminderPausedEvent(
    BillReminderId BillReminderId) : IDomainEvent
{
    /// <summary>
    /// UTC time of construction.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
