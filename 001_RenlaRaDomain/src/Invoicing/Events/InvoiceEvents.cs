/*
 * Defines the domain events for an invoice being created or one of its properties changing. Each
 * event sets OccurredOn to the UTC time at which it is constructed.
 */
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

public record InvoiceCreatedEvent(
    InvoiceId InvoiceId,
    string InvoiceNumber,
    CustomerId CustomerId,
    DateTime IssueDate) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

public record InvoiceUpdatedEvent(
    InvoiceId InvoiceId,
    string PropertyName) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
