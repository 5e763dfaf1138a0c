/*
 * States of a recurring invoice: active, paused, completed or cancelled.
 */
namespace RenlaRa.Domain.Invoicing;

public enum RecurringInvoiceStatus
{
    Active,
    Paused,
    Completed,
    Cancelled
}
