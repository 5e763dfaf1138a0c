using RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;
using RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Coordinators;

/// <summary>
/// Coordinator for performing bulk operations on multiple transactions.
/// Handles operation execution and result aggregation.
/// </summary>
public interface IBulkTransactionCoordinator
{
    /// <summary>
    /// Deletes multiple transactions by their IDs.
    /// </summary>
    /// <param name="transactionIds">The list of transaction IDs to delete.</param>
    /// <param name="allowReconciledModification">Whether to allow deletion of reconciled transactions.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BulkOperationResult> DeleteSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        bool allowReconciledModification = false,
        CancellationToken ct = default);

    /// <summary>
    /// Updates the category for multiple transactions.
    /// </summary>
    /// <param name="transactionIds">The list of transaction IDs to categorize.</param>
    /// <param name="categoryId">The category to assign.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BulkOperationResult> CategorizeSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid categoryId,
        CancellationToken ct = default);

    /// <summary>
    /// Marks multiple transactions as business transactions.
    /// </summary>
    /// <param name="transactionIds">The list of transaction IDs to mark.</param>
    /// <param name="businessId">The business ID to associate with the transactions.</param>
    /// <param name="businessPortion">The portion of the transaction that is business (0.0-1.0).</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BulkOperationResult> MarkAsBusinessAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid? businessId = null,
        decimal businessPortion = 1.0m,
        CancellationToken ct = default);

    /// <summary>
    /// Marks multiple transactions as personal transactions.
    /// </summary>
    /// <param name="transactionIds">The list of transaction IDs to mark.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BulkOperationResult> MarkAsPersonalAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);

    /// <summary>
    /// Batch updates the status of multiple transactions to the target status.
    /// </summary>
    Task<BatchUpdateStatusResult> BatchUpdateStatusAsync(
        IReadOnlyList<Guid> transactionIds,
        TransactionStatus targetStatus,
        CancellationToken ct = default);

    /// <summary>
    /// Performs batch editing of transaction fields including tags and payee.
    /// </summary>
    Task<BulkOperationResult> BatchEditFieldsAsync(
        IReadOnlyList<Guid> transactionIds,
        UpdateTransactionRequest editRequest,
        CancellationToken ct = default);

    /// <summary>
    /// Auto-categorizes multiple transactions.
    /// </summary>
    Task<AutoCategorizationResultDto> AutoCategorizeAsync(
        IReadOnlyList<Guid> transactionIds,
        bool applyHighConfidence = false,
        decimal? confidenceThreshold = null,
        IProgress<AiCategorizationProgress>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Adds tags to multiple transactions without removing existing tags.
    /// </summary>
    Task<BulkOperationResult> AddTagsToSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        IReadOnlyList<string> tagNames,
        IReadOnlyDictionary<Guid, IReadOnlyList<string>> existingTagsByTransaction,
        CancellationToken ct = default);

    /// <summary>
    /// Clears all tags from multiple transactions.
    /// </summary>
    Task<BulkOperationResult> ClearTagsForSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);

    /// <summary>
    /// Sets or clears the payee on multiple transactions.
    /// </summary>
    Task<BulkOperationResult> SetPayeeAsync(
        IReadOnlyList<Guid> transactionIds,
        string? payee,
        CancellationToken ct = default);
}

/// <summary>
/// Result summary for a bulk operation.
/// </summary>
public record BulkOperationResult
{
    /// <summary>
    /// Number of successfully processed transactions.
    /// </summary>
    public int SuccessCount { get; init; }

    /// <summary>
    /// Number of transactions that failed processing.
    /// </summary>
    public int FailureCount { get; init; }

    /// <summary>
    /// Total number of transactions in the operation.
    /// </summary>
    public int TotalCount { get; init; }

    /// <summary>
    /// Details of any failures that occurred.
    /// </summary>
    public IReadOnlyList<BulkOperationError> Errors { get; init; } = Array.Empty<BulkOperationError>();

    /// <summary>
    /// Whether all operations succeeded.
    /// </summary>
    public bool AllSucceeded => FailureCount == 0;

    /// <summary>
    /// Builds a result where every item succeeded and there are no errors; FailureCount stays zero,
    /// so AllSucceeded is true.
    /// </summary>
    public static BulkOperationResult Success(int count) => new()
    {
        SuccessCount = count,
        TotalCount = count
    };

    /// <summary>
    /// The result for an empty selection. AllSucceeded is true even though nothing ran, so callers
    /// needing work to be done should also check TotalCount.
    /// </summary>
    public static BulkOperationResult Empty() => new()
    {
        SuccessCount = 0,
        TotalCount = 0
    };
}

/// <summary>
/// Details of a failure for a specific transaction.
/// </summary>
public record BulkOperationError(Guid TransactionId, string Message);
