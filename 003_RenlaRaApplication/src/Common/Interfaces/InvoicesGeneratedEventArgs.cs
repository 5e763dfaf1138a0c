/*
 * Event data naming the invoices produced in a generation run, together with the recurring invoice
 * ids and any error messages.
 */
namespace RenlaRa.Application.Common.Interfaces;

public class InvoicesGeneratedEventArgs : EventArgs
{
    public int Count { get; }
    public IReadOnlyList<Guid> InvoiceIds { get; }
    public IReadOnlyList<Guid> RecurringInvoiceIds { get; }
    public IReadOnlyList<string> Errors { get; }

    public InvoicesGeneratedEventArgs(
        int count,
        IReadOnlyList<Guid> invoiceIds,
        IReadOnlyList<Guid> recurringInvoiceIds,
        IReadOnlyList<string>? errors = null)
    {
        // Count is stored as given and is not derived from InvoiceIds.
        Count = count;
        InvoiceIds = invoiceIds;
        RecurringInvoiceIds = recurringInvoiceIds;
        Errors = errors ?? Array.Empty<string>();
    }
}
