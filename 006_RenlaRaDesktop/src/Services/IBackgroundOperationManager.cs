/*
 * Declares tracking of background operations by string id: StartOperation registers one with its
 * CancellationTokenSource and optional progress sink and returns the id that UpdateProgress,
 * CompleteOperation, CancelOperation and GetOperation take, while OperationStateChanged reports
 * state changes.
 */
using System.Collections.Generic;

namespace RenlaRa.Desktop.Services;

public interface IBackgroundOperationManager
{
    IReadOnlyDictionary<string, BackgroundOperation> Operations { get; }

    event EventHandler<OperationStateChangedEventArgs>? OperationStateChanged;

    string StartOperation(string operationType, string description, CancellationTokenSource cts, IProgress<OperationProgress>? progress = null);
    BackgroundOperation? GetOperation(string operationId);
    BackgroundOperation? GetRunningOperationOfType(string operationType);
    void UpdateProgress(string operationId, int percentage, string? message = null);
    void CompleteOperation(string operationId, bool success, string? message = null);
    void CancelOperation(string operationId);
}
