using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when Invoice is sent to customer.
/// </summary>
public record InvoiceSentEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    CustomerId CustomerId,
    string CustomerEmail) : IDomainEvent
{
    /// <summary>
    /// Captured in UTC at construction; the email and number are copied into the event so handlers
    /// need not reload the invoice.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
