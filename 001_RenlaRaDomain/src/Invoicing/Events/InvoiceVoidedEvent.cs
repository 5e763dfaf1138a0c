using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when an invoice is voided.
/// </summary>
/// <param name="InvoiceId">ID of the voided invoice.</param>
/// <param name="InvoiceNumber">Invoice number.</param>
/// <param name="Reason">Reason for voiding.</param>
public record InvoiceVoidedEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    string Reason) : IDomainEvent
{
    /// <summary>
    /// Gets the timestamp when the event occurred.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
