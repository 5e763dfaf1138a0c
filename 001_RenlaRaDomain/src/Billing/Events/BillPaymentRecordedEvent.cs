/*
 * Immutable record announcing a payment recorded against a bill reminder.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillPaymentRecordedEvent(
    BillReminderId BillReminderId,
    BillPaymentId PaymentId,
    Money Amount,
    DateOnly PaidDate) : IDomainEvent
{
    /// <summary>
    /// Stamped once, in UTC, when the event is constructed.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
