using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when invoice totals are calculated/updated.
/// </summary>
/// <param name="InvoiceId">ID of the invoice with updated totals.</param>
/// <param name="Subtotal">New subtotal amount.</param>
/// <param name="TaxAmount">New tax amount.</param>
/// <param name="Total">New grand total.</param>
public record InvoiceTotalsCalculatedEvent(
    InvoiceId InvoiceId,
    decimal Subtotal,
    decimal TaxAmount,
    decimal Total) : IDomainEvent
{
    /// <summary>
    /// Gets the timestamp when the event occurred.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
