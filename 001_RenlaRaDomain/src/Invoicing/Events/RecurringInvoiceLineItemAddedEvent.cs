using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a line item is added to a recurring invoice template.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that received the line item.</param>
/// <param name="LineItemId">The new line item's ID.</param>
/// <param name="Description">The line item description.</param>
/// <param name="Amount">The line item amount.</param>
public record RecurringInvoiceLineItemAddedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    RecurringInvoiceLineItemId LineItemId,
    string Description,
    decimal Amount) : DomainEvent;
