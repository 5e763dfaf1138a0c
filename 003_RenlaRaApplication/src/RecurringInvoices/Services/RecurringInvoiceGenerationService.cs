/*
 * Runs recurring invoice generation and scheduled-send delivery on an hourly timer, and also
 * exposes each step for an immediate call. Start creates a timer whose first tick fires at once,
 * and each tick awaits generation before it processes due sends. Both steps go through the
 * mediator, turn exceptions into a one-error result instead of throwing, log the outcome and raise
 * an event only when there is something to report. The _isRunning flag is shared by Start, Stop
 * and the timer callback.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;
using RenlaRa.Application.RecurringInvoices.Commands.ProcessScheduledInvoiceSends;

namespace RenlaRa.Application.RecurringInvoices.Services;

/// <summary>
/// Background worker that periodically generates invoices from due recurring schedules
/// and then processes the scheduled invoice sends that are now due.
/// </summary>
/// <remarks>
/// Each tick generates the recurring invoices that are due, then delivers any scheduled
/// invoice sends that have come due.
/// </remarks>
public class RecurringInvoiceGenerationService : IRecurringInvoiceGenerationService, IDisposable
{
    private readonly IMediator _mediator;
    private readonly ILogger<RecurringInvoiceGenerationService>? _logger;
    private Timer? _timer;
    private bool _isRunning;

    /// <inheritdoc />
    public event EventHandler<InvoicesGeneratedEventArgs>? InvoicesGenerated;

    /// <inheritdoc />
    public event EventHandler<InvoicesDeliveredEventArgs>? InvoicesDelivered;

    private readonly TimeSpan _checkInterval = TimeSpan.FromHours(1);

    public RecurringInvoiceGenerationService(
        IMediator mediator,
        ILogger<RecurringInvoiceGenerationService>? logger = null)
    {
        _mediator = mediator;
        _logger = logger;
    }

    /// <inheritdoc />
    public void Start()
    {
        // Repeated Start calls return here, so only one timer exists at a time.
        if (_isRunning)
            return;

        _isRunning = true;
        // A zero due time makes the first run happen right away rather than an hour after Start.
        _timer = new Timer(OnTimerCallback, null, TimeSpan.Zero, _checkInterval);
        _logger?.LogInformation("Recurring invoice generation service started with interval {Interval}", _checkInterval);
    }

    /// <inheritdoc />
    public void Stop()
    {
        if (!_isRunning)
            return;

        _isRunning = false;
        // Disposing the timer stops future ticks but does not wait for a tick that is already
        // running.
        _timer?.Dispose();
        _timer = null;
        _logger?.LogInformation("Recurring invoice generation service stopped");
    }

    /// <inheritdoc />
    public async Task<GenerateRecurringInvoicesResult> GenerateNowAsync()
    {
        try
        {
            var result = await _mediator.Send(new GenerateRecurringInvoicesCommand());

            // Raise event for any subscribers (e.g., UI components)
            if (result.InvoicesGenerated > 0 || result.ErrorCount > 0)
            {
                // Handlers run inside the try, so a handler that throws is logged below and the
                // caller gets the one-error result in place of the real one.
                InvoicesGenerated?.Invoke(this, new InvoicesGeneratedEventArgs(
                    result.InvoicesGenerated,
                    result.GeneratedInvoiceIds,
                    result.RecurringInvoiceIds,
                    result.Errors));
            }

            if (result.InvoicesGenerated > 0)
            {
                _logger?.LogInformation(
                    "Generated {Count} invoices from {ScheduleCount} recurring invoice schedules",
                    result.InvoicesGenerated, result.RecurringInvoiceIds.Count);
            }

            if (result.ErrorCount > 0)
            {
                _logger?.LogWarning(
                    "Encountered {ErrorCount} errors while generating recurring invoices",
                    result.ErrorCount);

                foreach (var error in result.Errors)
                {
                    _logger?.LogWarning("Generation error: {Error}", error);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error generating recurring invoices");
            // The exception message becomes the only error and no invoices are counted, so callers
            // and the timer see a result rather than an exception.
            return new GenerateRecurringInvoicesResult
            {
                ErrorCount = 1,
                Errors = [ex.Message]
            };
        }
    }

    /// <inheritdoc />
    public async Task<ProcessScheduledInvoiceSendsResult> ProcessDueSendsAsync()
    {
        try
        {
            var result = await _mediator.Send(new ProcessScheduledInvoiceSendsCommand());

            // Raise event for any subscribers so delivery results are visible.
            if (result.Sent > 0 || result.Failed > 0 || result.AwaitingConfirmation > 0)
            {
                // Unlike generation, this event also fires when AwaitingConfirmation is the only
                // non-zero count.
                InvoicesDelivered?.Invoke(this, new InvoicesDeliveredEventArgs(
                    result.Sent, result.AwaitingConfirmation, result.Failed, result.Errors));
            }

            if (result.Sent > 0)
                _logger?.LogInformation("Delivered {Count} scheduled invoices", result.Sent);

            if (result.AwaitingConfirmation > 0)
                _logger?.LogInformation(
                    "{Count} overdue invoice deliveries are awaiting confirmation",
                    result.AwaitingConfirmation);

            // Each error string gets its own warning. This loop is not gated on Failed, unlike the
            // generation log above, which checks ErrorCount first.
            foreach (var error in result.Errors)
            {
                _logger?.LogWarning("Delivery error: {Error}", error);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error processing scheduled invoice sends");
            // Mirrors the generation fallback: the exception counts as one failed send, and no
            // delivery event is raised on this path.
            return new ProcessScheduledInvoiceSendsResult
            {
                Failed = 1,
                Errors = [ex.Message]
            };
        }
    }

    /// <summary>
    /// async void because the timer callback returns void. Nothing awaits it, so an exception
    /// escaping here would be rethrown on the thread pool, which is why the body is wrapped.
    /// </summary>
    private async void OnTimerCallback(object? state)
    {
        // Skips ticks that arrive after Stop has cleared the flag.
        if (!_isRunning)
            return;

        try
        {
            // Due sends are processed only after generation has finished for this tick.
            await GenerateNowAsync();
            await ProcessDueSendsAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in recurring invoice generation timer callback");
        }
    }

    public void Dispose()
    {
        // Stop returns early when not running, so Dispose can be called repeatedly or after Stop.
        Stop();
    }
}
