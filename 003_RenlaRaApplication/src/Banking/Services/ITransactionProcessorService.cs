using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Facade service that combines NSI lookup, ML prediction, and cloud AI fallback
/// to provide category suggestions for transactions.
/// NSI = Name Suggestion Index (user-learned payee→category mappings)
/// </summary>
public interface ITransactionProcessorService
{
    /// <summary>
    /// Get a suggestion for a single transaction.
    /// Checks NSI cache → Fuzzy matching → ML prediction → Cloud AI → No suggestion.
    /// </summary>
    /// <param name="transaction">The pending transaction to process</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Best available suggestion for the transaction</returns>
    Task<TransactionSuggestion> GetSuggestionAsync(
        PendingTransactionDto transaction,
        CancellationToken ct = default);

    /// <summary>
    /// Get a fast suggestion for a single transaction using ONLY NSI and fuzzy matching.
    /// Skips ML prediction and cloud AI.
    /// </summary>
    /// <param name="transaction">The pending transaction to process</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Best fast suggestion for the transaction (NSI only)</returns>
    Task<TransactionSuggestion> GetFastSuggestionAsync(
        PendingTransactionDto transaction,
        CancellationToken ct = default);

    /// <summary>
    /// Process a batch of transactions and return suggestions for each.
    /// </summary>
    /// <param name="transactions">Transactions to process</param>
    /// <param name="useAI">Whether to allow cloud AI fallback when confidence is low</param>
    /// <param name="useWebSearch">When true, Tier 3 runs through IWebEnrichedAIProcessor (web → cloud)</param>
    /// <param name="progress">Optional progress reporting</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Results for each transaction with processing metrics</returns>
    Task<TransactionProcessingResult> ProcessBatchAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        bool useAI = true,
        bool useWebSearch = false,
        IProgress<TransactionProcessingProgress>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Processes transactions for the assistant decisions phase.
    /// Handles transactions by confidence level:
    /// - High confidence (system/account sources) → auto-apply
    /// - Medium confidence (fuzzy matches, NSI) → show for review with pre-selection
    /// - Low confidence (AI, cloud) → queue for AI processing phase
    /// - No suggestion → queue for AI processing phase
    /// </summary>
    Task<AssistantProcessingResult> ProcessForAssistantAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        IProgress<AssistantProgressUpdate>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Progress reports a tuple of current index, total, current payee and suggestion source. When
    /// useCloudFallback is false, only non-cloud sources can supply a suggestion, and transactions
    /// they cannot categorize come back without a cloud result. The result pairs each input
    /// transaction with its suggestion so callers need not match them up by index or ID.
    /// </summary>
    Task<IReadOnlyList<(PendingTransactionDto Transaction, TransactionSuggestion Suggestion)>> GetBatchSuggestionsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        IProgress<(int completed, int total, string? payee, string? source)>? progress = null,
        bool useCloudFallback = true,
        CancellationToken ct = default);
}
