using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when a recurring invoice schedule is updated.
/// </summary>
/// <param name="RecurringInvoiceId">ID of the updated recurring invoice.</param>
/// <param name="PropertyName">Name of the updated property.</param>
public record RecurringInvoiceUpdatedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    string PropertyName) : DomainEvent;
