using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when line item is removed from Invoice.
/// </summary>
public record InvoiceLineItemRemovedEvent(
    InvoiceId InvoiceId,
    InvoiceLineItemId LineItemId) : IDomainEvent
{
    /// <summary>
    /// Set in UTC when constructed; only identifiers are carried, so handlers must look up removed
    /// item details elsewhere.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
