/*
 * Keeps a registry of long-running operations keyed by generated ids, so a view can find and
 * observe work that continues after navigation. The usual sequence is StartOperation, then any
 * number of UpdateProgress calls, then CompleteOperation or CancelOperation. Starting, completing
 * and cancelling raise OperationStateChanged, while progress updates go only to the caller's
 * IProgress. Finished entries stay listed for a while so a final result can be shown: five minutes
 * after completion or failure, one minute after cancellation.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Central service for managing background operations that persist across page navigation.
/// </summary>
public class BackgroundOperationManager : ObservableObject, IBackgroundOperationManager
{
    /// <summary>
    /// A concurrent dictionary, so operations can be added, looked up and removed from background
    /// threads without extra locking.
    /// </summary>
    private readonly ConcurrentDictionary<string, BackgroundOperation> _operations = new();

    /// <summary>
    /// Exposes the live dictionary as a read-only view. Entries removed by the delayed cleanup
    /// disappear from it.
    /// </summary>
    public IReadOnlyDictionary<string, BackgroundOperation> Operations => _operations;

    /// <inheritdoc/>
    public event EventHandler<OperationStateChangedEventArgs>? OperationStateChanged;

    /// <inheritdoc/>
    public string StartOperation(string operationType, string description,
        CancellationTokenSource cts, IProgress<OperationProgress>? progress = null)
    {
        // The id is the type, an underscore and a 32-hex-digit GUID, for example "Import_3f2a…".
        // This lets several operations of the same type run at once.
        var operationId = $"{operationType}_{Guid.NewGuid():N}";

        var operation = new BackgroundOperation
        {
            Id = operationId,
            Type = operationType,
            Description = description,
            CancellationTokenSource = cts,
            Progress = progress,
            StartedAt = DateTime.UtcNow,
            State = OperationState.Running
        };

        _operations[operationId] = operation;
        RaiseOperationStateChanged(operation, OperationState.Running);

        return operationId;
    }

    /// <inheritdoc/>
    public BackgroundOperation? GetOperation(string operationId)
    {
        return _operations.TryGetValue(operationId, out var op) ? op : null;
    }

    /// <inheritdoc/>
    public BackgroundOperation? GetRunningOperationOfType(string operationType)
    {
        // Returns the first running match. A concurrent dictionary has no defined order, so when
        // two operations of the same type are running, either one may be returned.
        return _operations.Values.FirstOrDefault(o =>
            o.Type == operationType && o.State == OperationState.Running);
    }

    /// <inheritdoc/>
    public void UpdateProgress(string operationId, int percentage, string? message = null)
    {
        // An unknown or already removed id is ignored without error.
        if (_operations.TryGetValue(operationId, out var operation))
        {
            operation.ProgressPercentage = percentage;
            // A null message keeps the previous status text, but the progress report below still
            // passes the null on.
            if (message != null)
                operation.StatusMessage = message;

            operation.Progress?.Report(new OperationProgress(percentage, message));
        }
    }

    /// <inheritdoc/>
    public void CompleteOperation(string operationId, bool success, string? message = null)
    {
        if (_operations.TryGetValue(operationId, out var operation))
        {
            // The success flag chooses Completed or Failed. The message replaces the status text,
            // even when it is null.
            operation.State = success ? OperationState.Completed : OperationState.Failed;
            operation.StatusMessage = message;
            operation.CompletedAt = DateTime.UtcNow;
            RaiseOperationStateChanged(operation, operation.State);

            // The removal is fire-and-forget. It is not awaited, so this method returns
            // immediately.
            _ = RemoveAfterDelayAsync(operationId, TimeSpan.FromMinutes(5));
        }
    }

    /// <inheritdoc/>
    public void CancelOperation(string operationId)
    {
        if (_operations.TryGetValue(operationId, out var operation))
        {
            // The token is cancelled first so the running work can observe it. The state is then
            // set to Cancelled here rather than by the work itself.
            operation.CancellationTokenSource?.Cancel();
            operation.State = OperationState.Cancelled;
            operation.StatusMessage = "Cancelled by user";
            operation.CompletedAt = DateTime.UtcNow;
            RaiseOperationStateChanged(operation, OperationState.Cancelled);

            _ = RemoveAfterDelayAsync(operationId, TimeSpan.FromMinutes(1));
        }
    }

    private async Task RemoveAfterDelayAsync(string operationId, TimeSpan delay)
    {
        // Waits out the delay and then removes the entry. TryRemove does nothing if the entry is
        // already gone.
        await Task.Delay(delay);
        _operations.TryRemove(operationId, out _);
    }

    private void RaiseOperationStateChanged(BackgroundOperation operation, OperationState newState)
    {
        // Handlers run synchronously on whatever thread changed the state, which may be a
        // background thread.
        OperationStateChanged?.Invoke(this, new OperationStateChangedEventArgs(operation, newState));
    }
}
