/*
 * Event data giving the counts of invoices that were sent, that are awaiting confirmation and that
 * failed, plus error messages.
 */
namespace RenlaRa.Application.Common.Interfaces;

public class InvoicesDeliveredEventArgs : EventArgs
{
    public int Sent { get; }
    public int AwaitingConfirmation { get; }
    public int Failed { get; }
    public IReadOnlyList<string> Errors { get; }

    public InvoicesDeliveredEventArgs(
        int sent,
        int awaitingConfirmation,
        int failed,
        IReadOnlyList<string>? errors = null)
    {
        Sent = sent;
        AwaitingConfirmation = awaitingConfirmation;
        Failed = failed;
        // A null errors argument becomes an empty list, so handlers can enumerate Errors without a
        // null check.
        Errors = errors ?? Array.Empty<string>();
    }
}
