using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when an invoice becomes overdue.
/// </summary>
/// <param name="InvoiceId">ID of the overdue invoice.</param>
/// <param name="InvoiceNumber">Invoice number.</param>
/// <param name="CustomerId">Customer who owes the money.</param>
/// <param name="DueDate">Original due date.</param>
/// <param name="AmountDue">Outstanding amount.</param>
public record InvoiceOverdueEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    CustomerId CustomerId,
    DateTime DueDate,
    decimal AmountDue) : IDomainEvent
{
    /// <summary>
    /// Gets the timestamp when the event occurred.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
