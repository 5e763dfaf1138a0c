using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a recurring invoice is paused.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that was paused.</param>
public record RecurringInvoicePausedEvent(RecurringInvoiceId RecurringInvoiceId) : DomainEvent;
