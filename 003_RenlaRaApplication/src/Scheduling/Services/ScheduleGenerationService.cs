/*
 * Runs schedule generation either on demand or from a timer every fifteen minutes. Start creates
 * the timer with a zero due time, so the first run happens immediately. Each tick calls
 * GenerateNowAsync, which sends the generation command through the mediator, raises
 * TransactionsGenerated when anything was created, and turns exceptions into a result carrying the
 * message. Stop and Dispose clear the running flag and dispose the timer. The callback also checks
 * the flag, so ticks that arrive after Stop do nothing.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions;

namespace RenlaRa.Application.Scheduling.Services;

/// <summary>
/// Background service that periodically generates scheduled transactions.
/// </summary>
public class ScheduleGenerationService : IScheduleGenerationService, IDisposable
{
    private readonly IMediator _mediator;
    private readonly ILogger<ScheduleGenerationService>? _logger;
    private System.Threading.Timer? _timer;
    private bool _isRunning;

    /// <summary>
    /// How often to check for due transactions (default: every 15 minutes).
    /// </summary>
    private readonly TimeSpan _checkInterval = TimeSpan.FromMinutes(15);

    public ScheduleGenerationService(IMediator mediator, ILogger<ScheduleGenerationService>? logger = null)
    {
        _mediator = mediator;
        _logger = logger;
    }

    /// <inheritdoc />
    public event EventHandler<TransactionsGeneratedEventArgs>? TransactionsGenerated;

    /// <inheritdoc />
    public void Start()
    {
        // Repeated Start calls are ignored, so an instance holds at most one timer.
        if (_isRunning)
            return;

        _isRunning = true;
        _timer = new System.Threading.Timer(OnTimerCallback, null, TimeSpan.Zero, _checkInterval);
        _logger?.LogInformation("Schedule generation service started with interval {Interval}", _checkInterval);
    }

    /// <inheritdoc />
    public void Stop()
    {
        if (!_isRunning)
            return;

        _isRunning = false;
        _timer?.Dispose();
        _timer = null;
        _logger?.LogInformation("Schedule generation service stopped");
    }

    /// <inheritdoc />
    public async Task<GenerateScheduledTransactionsResult> GenerateNowAsync()
    {
        try
        {
            var result = await _mediator.Send(new GenerateScheduledTransactionsCommand());

            // Subscribers are notified only when at least one transaction was created; runs that
            // create nothing raise no event.
            if (result.TransactionsGenerated > 0)
            {
                TransactionsGenerated?.Invoke(this,
                    new TransactionsGeneratedEventArgs(result.TransactionsGenerated, result.GeneratedTransactionIds));

                _logger?.LogInformation(
                    "Generated {Count} transactions from {ScheduleCount} schedules",
                    result.TransactionsGenerated,
                    result.SchedulesProcessed);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error generating scheduled transactions");
            // Failures are reported through the result's Errors instead of being thrown, so
            // callers and the timer callback receive a result object either way.
            return new GenerateScheduledTransactionsResult { Errors = [ex.Message] };
        }
    }

    /// <summary>
    /// Timer callbacks are synchronous, so this method is async void and has no awaiting caller to
    /// receive an exception. The catch handles anything that escapes, although GenerateNowAsync
    /// already catches its own errors.
    /// </summary>
    private async void OnTimerCallback(object? state)
    {
        if (!_isRunning)
            return;

        try
        {
            await GenerateNowAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in schedule generation timer callback");
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
