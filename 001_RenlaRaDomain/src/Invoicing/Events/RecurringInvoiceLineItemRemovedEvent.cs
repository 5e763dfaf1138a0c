using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a line item is removed from a recurring invoice template.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that had the line item removed.</param>
/// <param name="LineItemId">The removed line item's ID.</param>
public record RecurringInvoiceLineItemRemovedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    RecurringInvoiceLineItemId LineItemId) : DomainEvent;
