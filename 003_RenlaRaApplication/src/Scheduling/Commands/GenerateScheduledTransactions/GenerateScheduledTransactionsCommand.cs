using RenlaRa.Application.Common;

namespace RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions;

/// <summary>
/// Command to generate transactions from all due scheduled transactions, or from one schedule.
/// </summary>
/// <param name="AsOfDate">Date to check for due transactions. Defaults to today.</param>
/// <param name="ScheduleId">When given, only this schedule is generated.</param>
public record GenerateScheduledTransactionsCommand(DateOnly? AsOfDate = null, Guid? ScheduleId = null) : ICommand<GenerateScheduledTransactionsResult>;

/// <summary>
/// Result of generating transactions from scheduled transactions.
/// </summary>
public record GenerateScheduledTransactionsResult
{
    /// <summary>
    /// Number of transactions generated.
    /// </summary>
    public int TransactionsGenerated { get; init; }

    /// <summary>
    /// Number of scheduled transactions processed.
    /// </summary>
    public int SchedulesProcessed { get; init; }

    /// <summary>
    /// Number of scheduled transactions that encountered errors.
    /// </summary>
    public int SchedulesWithErrors { get; init; }

    /// <summary>
    /// IDs of generated transactions.
    /// </summary>
    public IReadOnlyList<Guid> GeneratedTransactionIds { get; init; } = Array.Empty<Guid>();

    /// <summary>
    /// Error messages for failed schedules.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
}
