using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Services;

/// <summary>
/// Dispatches one due scheduled invoice send.
/// </summary>
public interface IScheduledInvoiceSendDispatcher
{
    /// <summary>
    /// Attempts to send the given scheduled invoice and reports the outcome.
    /// </summary>
    Task<ScheduledSendOutcome> DispatchAsync(
        ScheduledInvoiceSend send,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Outcome of attempting to dispatch one due scheduled invoice.
/// Replaces the approval workflow's human click (revised plan §6) with an
/// automatic, undoable send — a wrongly-fired send is a Void away, not lost.
/// </summary>
public enum ScheduledSendResult
{
    /// <summary>The invoice was issued/emailed and the fire recorded.</summary>
    Sent,

    /// <summary>
    /// Nothing was sent, by design. Covers: not yet due, already fired (a row
    /// that predates the mark-on-success change, or a re-entrant sweep), and
    /// the user's deliberate retention choices (series deactivated, template
    /// unrecordable, no resolvable recipients). The pre-refactor sweep
    /// no-op'd silently on these too; this is not a failure.
    /// </summary>
    Suppressed,

    /// <summary>
    /// The send was attempted and did not complete — a real failure the row's
    /// LastSendError records. Distinct from <see cref="Suppressed"/> so the
    /// drain can produce the "N sent, N suppressed, N failed" summary.
    /// </summary>
    Failed
}
