using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Amazon.Coordinators;

/// <summary>
/// Coordinates Amazon order matching operations.
/// This interface isolates ViewModels from direct dependencies on multiple Amazon services.
/// </summary>
public interface IAmazonMatchingCoordinator
{
    /// <summary>
    /// Find Amazon order matches for a transaction.
    /// </summary>
    /// <param name="transaction">The transaction to find matches for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Match coordinator result with possible order matches.</returns>
    Task<AmazonMatchCoordinatorResult> FindMatchesAsync(
        TransactionDto transaction,
        CancellationToken ct = default);

    /// <summary>
    /// Batch process Amazon matching for multiple transactions.
    /// </summary>
    /// <param name="transactions">The transactions to process.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <param name="progress">Optional progress reporting.</param>
    /// <returns>Batch processing result with ready/review/skipped counts.</returns>
    Task<AmazonBatchResult> ProcessBatchAsync(
        IReadOnlyList<TransactionDto> transactions,
        CancellationToken ct = default,
        IProgress<AmazonBatchProgress>? progress = null);

    /// <summary>
    /// Get NSI category suggestion for a specific Amazon item.
    /// Called when user selects an Amazon order match to auto-fill category.
    /// </summary>
    /// <param name="itemDescription">The Amazon item description from the order.</param>
    /// <param name="accountId">The account the transaction belongs to (for context).</param>
    /// <param name="transactionDate">The transaction date (for year filtering).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Category suggestion or null if none found.</returns>
    Task<TransactionSuggestion?> GetCategorySuggestionForItemAsync(
        string itemDescription,
        Guid accountId,
        DateOnly transactionDate,
        CancellationToken ct = default);

    /// <summary>
    /// Apply an Amazon order match decision - creates split transaction.
    /// When isRefundMatch=true, no categoryId is stored (refund categories deferred for batch dialog).
    /// Returns true if successful, false otherwise.
    /// filteredItemAmounts: optional overrides for shipping-filtered per-item amounts.
    /// chargeId: optional chargesAndFees.paymentMethodIdentifier for item-level charge matching.
    /// </summary>
    Task<bool> ApplyMatchAsync(
        Guid orderId,
        Guid transactionId,
        int confidence,
        IReadOnlyDictionary<Guid, Guid> itemCategories,
        Guid? shippingCategoryId,
        IReadOnlyDictionary<Guid, decimal>? filteredItemAmounts = null,
        CancellationToken ct = default,
        bool isRefundMatch = false,
        Guid? chargeId = null);
}
