using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when a payment is received for an invoice.
/// </summary>
/// <param name="InvoiceId">ID of the invoice.</param>
/// <param name="PaymentId">ID of the payment.</param>
/// <param name="Amount">Payment amount.</param>
/// <param name="NewBalance">New outstanding balance after payment.</param>
/// <param name="IsFullyPaid">Whether the invoice is now fully paid.</param>
public record InvoicePaymentReceivedEvent(
    InvoiceId InvoiceId,
    InvoicePaymentId PaymentId,
    decimal Amount,
    decimal NewBalance,
    bool IsFullyPaid) : IDomainEvent
{
    /// <summary>
    /// Gets the timestamp when the event occurred.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
