/*
 * Lifecycle states of an invoice, from Draft through sending, payment, overdue and cancellation.
 */
namespace RenlaRa.Domain.Invoicing;

public enum InvoiceStatus
{
    Draft,
    Sent,
    Viewed,
    PartiallyPaid,
    Paid,
    Overdue,
    Cancelled
}
