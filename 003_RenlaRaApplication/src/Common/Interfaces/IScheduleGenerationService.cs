using RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Background service that periodically generates transactions from due scheduled transactions.
/// </summary>
public interface IScheduleGenerationService
{
    /// <summary>
    /// Starts the background service that periodically checks for scheduled transactions to generate.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops the background service.
    /// </summary>
    void Stop();

    /// <summary>
    /// Manually triggers transaction generation immediately (for manual runs via UI or CLI).
    /// </summary>
    Task<GenerateScheduledTransactionsResult> GenerateNowAsync();

    /// <summary>
    /// Event raised when transactions are generated, allowing external components to react.
    /// </summary>
    event EventHandler<TransactionsGeneratedEventArgs>? TransactionsGenerated;
}
