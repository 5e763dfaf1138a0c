/*
 * Kinds of events recorded in an invoice's activity history, covering creation, edits, sending,
 * payment, voiding and finalization.
 */
namespace RenlaRa.Domain.Invoicing;

public enum InvoiceActivityType
{
    Created,
    Updated,
    Sent,
    Viewed,
    PaymentReceived,
    FullyPaid,
    BecameOverdue,
    Voided,
    ReminderSent,
    LineItemAdded,
    LineItemRemoved,
    PdfGenerated,
    NoteAdded,
    PaymentUpdated,
    PaymentRemoved,
    Finalized
}
