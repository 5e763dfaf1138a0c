/*
 * Event data for a skipped recurring-invoice date and the next date to generate.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing.Events;

public record RecurringInvoiceSkippedEvent(
    RecurringInvoiceId RecurringInvoiceId,
    DateOnly SkippedDate,
    DateOnly NextGenerationDate
) : DomainEvent;
