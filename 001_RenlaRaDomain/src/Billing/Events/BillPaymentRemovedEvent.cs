/*
 * Immutable record announcing that a payment was removed from a bill reminder.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing.Events;

public record BillPaymentRemovedEvent(
    BillReminderId BillReminderId,
    BillPaymentId PaymentId,
    DateOnly RemovedDueDate,
    bool RolledBackNextDueDate) : IDomainEvent
{
    /// <summary>
    /// Set at construction, and record equality compares it too.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
