using RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;
using RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Coordinators;

/// <summary>
/// Coordinates bulk transaction operations.
/// </summary>
public interface IBulkTransactionCoordinator
{
    /// <summary>
    /// Deletes selected transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to delete.</param>
    /// <param name="allowReconciledModification">Whether to allow modifying reconciled transactions.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> DeleteSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        bool allowReconciledModification = false,
        CancellationToken ct = default);

    /// <summary>
    /// Assigns a category to selected transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="categoryId">The category to assign.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> CategorizeSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid categoryId,
        CancellationToken ct = default);

    /// <summary>
    /// Marks selected transactions as business transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="businessId">Optional business entity ID.</param>
    /// <param name="businessPortion">Business portion percentage (default 100%).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> MarkAsBusinessAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid? businessId = null,
        decimal businessPortion = 1.0m,
        CancellationToken ct = default);

    /// <summary>
    /// Marks selected transactions as personal (non-business).
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> MarkAsPersonalAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);

    /// <summary>
    /// Batch updates transaction status.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="targetStatus">The target status.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Detailed batch status result.</returns>
    Task<BatchUpdateStatusResult> BatchUpdateStatusAsync(
        IReadOnlyList<Guid> transactionIds,
        TransactionStatus targetStatus,
        CancellationToken ct = default);

    /// <summary>
    /// Batch edits common fields across selected transactions.
    /// Only non-null fields in the request are applied.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="editRequest">The fields to update.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> BatchEditFieldsAsync(
        IReadOnlyList<Guid> transactionIds,
        UpdateTransactionRequest editRequest,
        CancellationToken ct = default);

    /// <summary>
    /// Sets the payee/description on selected transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="payee">The payee name to set.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> SetPayeeAsync(
        IReadOnlyList<Guid> transactionIds,
        string payee,
        CancellationToken ct = default);

    /// <summary>
    /// Adds tags to selected transactions (after their existing tags).
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="tagNames">Tag names to add.</param>
    /// <param name="existingTagsByTransaction">Existing tags per transaction.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> AddTagsToSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        IReadOnlyList<string> tagNames,
        IReadOnlyDictionary<Guid, IReadOnlyList<string>> existingTagsByTransaction,
        CancellationToken ct = default);

    /// <summary>
    /// Clears all tags from selected transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to update.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The operation result.</returns>
    Task<BulkOperationResult> ClearTagsForSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);

    /// <summary>
    /// Uses AI to suggest and optionally apply categories for selected transactions.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to categorize.</param>
    /// <param name="applyHighConfidence">Whether to automatically apply high-confidence suggestions.</param>
    /// <param name="confidenceThreshold">Minimum confidence for auto-apply (default 0.85).</param>
    /// <param name="progress">Optional progress reporter.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The auto-categorization result with suggestions.</returns>
    Task<AutoCategorizationResultDto> AutoCategorizeAsync(
        IReadOnlyList<Guid> transactionIds,
        bool applyHighConfidence = false,
        decimal? confidenceThreshold = null,
        IProgress<AiCategorizationProgress>? progress = null,
        CancellationToken ct = default);
}
