using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

/// <summary>
/// Raised when a paused recurring invoice is resumed.
/// </summary>
/// <param name="RecurringInvoiceId">The recurring invoice that was resumed.</param>
/// <param name="NextGenerationDate">The date when the next invoice will be generated.</param>
public record RecurringInvoiceResumedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    DateOnly NextGenerationDate) : DomainEvent;
