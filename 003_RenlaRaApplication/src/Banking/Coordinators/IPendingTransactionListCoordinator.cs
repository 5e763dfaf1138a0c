using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Coordinates loading and enrichment of pending transactions for the Transaction List.
/// Handles suggestion fetching, account flipping detection, and current account ID tracking.
/// </summary>
public interface IPendingTransactionListCoordinator
{
    /// <summary>
    /// Loads pending transactions for an account and enriches them with suggestions.
    /// </summary>
    /// <param name="accountId">The account ID (null for all accounts).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result containing transactions, counts, and current account ID.</returns>
    Task<PendingTransactionListResult> LoadTransactionsAsync(Guid? accountId, CancellationToken ct = default);

    /// <summary>
    /// Loads pending transactions WITHOUT loading suggestions.
    /// Returns transactions with NSI pre-processing already applied but no AI/suggestion enrichment.
    /// Use this for progressive loading where you want to show transactions immediately
    /// and load suggestions separately in the background.
    /// </summary>
    /// <param name="accountId">The account ID (null for all accounts).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result containing transactions without suggestions.</returns>
    Task<PendingTransactionListResult> LoadTransactionsRawAsync(Guid? accountId, CancellationToken ct = default);

    /// <summary>
    /// Enriches existing transactions with AI suggestions.
    /// Used for progressive loading - called after LoadTransactionsRawAsync shows initial results.
    /// </summary>
    /// <param name="transactions">The transactions to enrich with suggestions.</param>
    /// <param name="accountId">The current account ID (for account flip detection).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result containing enriched transactions (same instances, updated suggestions).</returns>
    Task<PendingTransactionListResult> EnrichTransactionsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        Guid? accountId,
        CancellationToken ct = default);

    /// <summary>
    /// Bulk accepts transactions using the Microsoft CQRS singleton pattern.
    /// Creates ONE AcceptPendingTransactionsCommand with ALL transaction IDs,
    /// then ONE handler instance processes ALL of them.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to accept.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result with success/failure counts and timing info.</returns>
    Task<BulkOperationResult> BulkAcceptAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);

    /// <summary>
    /// Bulk excludes transactions using CQRS pattern.
    /// </summary>
    /// <param name="transactionIds">Transaction IDs to exclude.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result with success/failure counts and timing info.</returns>
    Task<BulkOperationResult> BulkExcludeAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default);
}
