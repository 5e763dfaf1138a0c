using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when Invoice status changes.
/// </summary>
public record InvoiceStatusChangedEvent(
    InvoiceId InvoiceId,
    InvoiceStatus OldStatus,
    InvoiceStatus NewStatus) : IDomainEvent
{
    /// <summary>
    /// Set once at construction in UTC, so it records when the event object was created, not when a
    /// handler later reads it.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
