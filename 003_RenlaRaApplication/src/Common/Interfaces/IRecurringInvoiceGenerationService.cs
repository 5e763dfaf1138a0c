using RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;
using RenlaRa.Application.RecurringInvoices.Commands.ProcessScheduledInvoiceSends;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Background service that periodically generates invoices from recurring invoice templates.
/// </summary>
public interface IRecurringInvoiceGenerationService
{
    /// <summary>
    /// Starts the background service that periodically checks for invoices to generate.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops the background service.
    /// </summary>
    void Stop();

    /// <summary>
    /// Manually triggers invoice generation immediately (for manual runs via UI or CLI).
    /// </summary>
    Task<GenerateRecurringInvoicesResult> GenerateNowAsync();

    /// <summary>
    /// Manually triggers processing of due scheduled sends (for manual runs via UI or CLI).
    /// </summary>
    Task<ProcessScheduledInvoiceSendsResult> ProcessDueSendsAsync();

    /// <summary>
    /// Event raised when invoices are generated, allowing external components (like the notifier)
    /// to react. Handlers are invoked so the caller can pass the result along.
    /// </summary>
    event EventHandler<InvoicesGeneratedEventArgs>? InvoicesGenerated;

    /// <summary>
    /// Event raised when scheduled sends are processed, allowing the notifier to report delivery results.
    /// </summary>
    event EventHandler<InvoicesDeliveredEventArgs>? InvoicesDelivered;
}
