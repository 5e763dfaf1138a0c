using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Interfaces;

/// <summary>
/// Service for finding matching transactions for Amazon orders.
/// Enhanced matching algorithm with variance checks and transfer pair integration.
/// </summary>
public interface IAmazonOrderMatchingService
{
    /// <summary>
    /// Finds potential matching transactions for an Amazon order.
    /// </summary>
    Task<AmazonOrderMatchResult> FindMatchesAsync(
        Guid orderId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds Amazon order matches for a transaction.
    /// </summary>
    Task<TransactionAmazonMatchResult> FindMatchingOrdersForTransactionAsync(
        Guid transactionId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records a match between an Amazon order and a transaction.
    /// </summary>
    Task RecordMatchAsync(
        Guid orderId,
        Guid transactionId,
        int confidence,
        string? notes = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the match for an Amazon order.
    /// </summary>
    Task ClearMatchAsync(
        Guid orderId,
        CancellationToken cancellationToken = default);

    Task DismissOrderAsync(
        Guid orderId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a split transaction from an Amazon order and matched transaction.
    /// Optionally assigns categories to items. When refund round-trips filtered items,
    /// filteredItemAmounts overrides the original item amounts in the split.
    /// When transactionIdOverride is provided (account-side update for refund round-trips),
    /// the existing split is found by ID and updated with the new transaction context.
    /// When preserveOrderState is true, the order's ProcessingState and IsMatched flag
    /// are NOT overwritten — the order stays at its current state while a split is added
    /// for a new transaction. Used for refund round-trip account-side splits.
    /// </summary>
    Task<Guid> CreateSplitTransactionAsync(
        Guid orderId,
        IReadOnlyDictionary<Guid, Guid>? itemCategories = null,
        Guid? shippingCategoryId = null,
        Guid? defaultCategoryId = null,
        IReadOnlyDictionary<Guid, decimal>? filteredItemAmounts = null,
        CancellationToken cancellationToken = default,
        Guid? transactionIdOverride = null,
        bool preserveOrderState = false);

    /// <summary>
    /// Records a match between an Amazon order item charge and a transaction.
    /// </summary>
    Task RecordChargeMatchAsync(
        Guid chargeId,
        Guid transactionId,
        int confidence,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Auto-matches all unmatched orders that have high-confidence matches.
    /// </summary>
    Task<int> AutoMatchUnmatchedOrdersAsync(
        int? minimumConfidence = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets Amazon orders that need matching.
    /// </summary>
    Task<IReadOnlyList<AmazonOrderSummaryDto>> GetOrdersNeedingMatchingAsync(
        CancellationToken cancellationToken = default);
}
