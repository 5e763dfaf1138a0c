using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when Invoice is cancelled.
/// </summary>
public record InvoiceCancelledEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    string Reason) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC when the record is built; the cancellation reason travels with the event
    /// unchanged.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
