using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Domain event raised when a recurring invoice schedule is created.
/// </summary>
/// <param name="RecurringInvoiceId">ID of the recurring invoice schedule.</param>
/// <param name="CustomerId">Customer for recurring invoices.</param>
/// <param name="Frequency">Billing frequency.</param>
/// <param name="StartDate">Start date of the schedule.</param>
public record RecurringInvoiceCreatedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    CustomerId CustomerId,
    ScheduleFrequency Frequency,
    DateOnly StartDate) : DomainEvent;
