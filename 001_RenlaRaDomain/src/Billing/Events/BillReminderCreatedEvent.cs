/*
 * Immutable record announcing a new bill reminder with its payee, estimated amount and next due
 * date.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillReminderCreatedEvent(
    BillReminderId BillReminderId,
    string Payee,
    Money EstimatedAmount,
    DateOnly NextDueDate) : IDomainEvent
{
    /// <summary>
    /// UTC creation time, which a `with` copy keeps unchanged.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
