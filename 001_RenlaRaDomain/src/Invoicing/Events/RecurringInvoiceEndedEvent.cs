using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a recurring invoice ends.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that ended.</param>
/// <param name="TotalGenerated">Total number of invoices generated.</param>
/// <param name="FinalStatus">The final status.</param>
public record RecurringInvoiceEndedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    int TotalGenerated,
    RecurringInvoiceStatus FinalStatus) : DomainEvent;
