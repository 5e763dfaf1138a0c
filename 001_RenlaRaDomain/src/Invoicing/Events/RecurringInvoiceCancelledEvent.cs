using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a recurring invoice is cancelled.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that was cancelled.</param>
/// <param name="Reason">Optional cancellation reason.</param>
public record RecurringInvoiceCancelledEvent(
    RecurringInvoiceId RecurringInvoiceId,
    string? Reason) : DomainEvent;
