using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when Invoice is paid.
/// </summary>
public record InvoicePaidEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    decimal Amount,
    DateTime PaymentDate) : IDomainEvent
{
    /// <summary>
    /// Creation time in UTC, separate from PaymentDate, which is the caller-supplied date of the
    /// payment itself.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
