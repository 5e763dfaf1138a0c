using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when line item is added to Invoice.
/// </summary>
public record InvoiceLineItemAddedEvent(
    InvoiceId InvoiceId,
    InvoiceLineItemId LineItemId,
    string Description,
    decimal Amount) : IDomainEvent
{
    /// <summary>
    /// UTC creation time; with-expressions copy this value, so a cloned event keeps the original
    /// timestamp.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
