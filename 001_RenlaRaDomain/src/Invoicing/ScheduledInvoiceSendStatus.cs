/*
 * Outcome states of a scheduled invoice send: pending, sent, failed or cancelled.
 */
namespace RenlaRa.Domain.Invoicing
{
    public enum ScheduledInvoiceSendStatus
    {
        Pending,
        Sent,
        Failed,
        Cancelled
    }
}
