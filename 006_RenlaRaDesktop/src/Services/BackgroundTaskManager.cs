/*
 * Defines the data for tracking background work. A BackgroundOperation has fixed identity fields,
 * a cancellation source and an optional progress reporter, plus settable state, percentage and
 * status fields that change while it runs. OperationProgress carries one progress report, and
 * OperationStateChangedEventArgs pairs an operation with a state.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public class BackgroundOperation
{
    public string Id { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// The null! default only quiets the nullable warning, so creators must set this in the object
    /// initializer.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource { get; init; } = null!;
    public IProgress<OperationProgress>? Progress { get; init; }
    public DateTime StartedAt { get; init; }
    /// <summary>
    /// Unlike the init-only StartedAt, this is nullable and settable, so it can stay empty until
    /// the operation finishes.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public OperationState State { get; set; }
    public int ProgressPercentage { get; set; }
    public string StatusMessage { get; set; } = null!;
}

public record OperationProgress(int Percentage, string Message);

/// <summary>
/// Event args for operation state changes
/// </summary>
public class OperationStateChangedEventArgs : EventArgs
{
    public BackgroundOperation Operation { get; }
    /// <summary>
    /// Stored separately at construction, so it keeps the state that was passed in even if
    /// Operation.State is changed later.
    /// </summary>
    public OperationState State { get; }

    public OperationStateChangedEventArgs(BackgroundOperation operation, OperationState state)
    {
        Operation = operation;
        State = state;
    }
}
