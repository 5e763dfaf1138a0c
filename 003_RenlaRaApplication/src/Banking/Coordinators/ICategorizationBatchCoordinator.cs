using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Coordinates batch workflows for transaction categorization operations.
/// Encapsulates complex multi-step workflows including:
/// - Applying batch decisions (accept accounts + categories)
/// - Processing AI suggestions in batches
/// - Handling auto-matched transactions
/// </summary>
public interface ICategorizationBatchCoordinator
{
    /// <summary>
    /// Applies multiple user decisions atomically.
    /// Used after user reviews and confirms Account → Category assignments.
    /// </summary>
    /// <param name="decisions">User decisions to apply.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result with success/failure counts and timing info.</returns>
    Task<BatchApplyResult> ApplyDecisionsAsync(
        IReadOnlyList<UserDecision> decisions,
        CancellationToken ct = default);

    /// <summary>
    /// Applies auto-matched transactions from the assistant.
    /// Auto-matched items come from Account pattern matching (e.g., AMZN = Amazon Retail).
    /// </summary>
    /// <param name="autoApplied">Auto-matched items from assistant processing.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result with success/failure counts.</returns>
    Task<BatchApplyResult> ApplyAutoMatchedAsync(
        IReadOnlyList<AutoAppliedItem> autoApplied,
        CancellationToken ct = default);

    /// <summary>
    /// Processes AI suggestions for multiple transactions.
    /// Handles concurrency limiting and progress reporting.
    /// </summary>
    /// <param name="transactions">Transactions to get AI suggestions for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <param name="progress">Optional progress reporting.</param>
    /// <returns>AI processing result with suggestions and timing.</returns>
    Task<AIBatchProcessingResult> ProcessAIRequestsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        CancellationToken ct = default,
        IProgress<AIBatchProgress>? progress = null);
}

// AIBatchProcessingResult: the copy built is AIBatchProcessingResult.cs.
