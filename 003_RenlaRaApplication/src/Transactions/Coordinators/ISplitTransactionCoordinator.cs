using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Transactions.Coordinators;

/// <summary>
/// Coordinates split transaction operations using MediatR commands and queries.
/// </summary>
public interface ISplitTransactionCoordinator
{
    /// <summary>
    /// Validates split line amounts against parent transaction.
    /// </summary>
    /// <param name="totalAmount">Parent transaction total amount.</param>
    /// <param name="lines">Split lines to validate.</param>
    /// <param name="allowSingleLine">Whether to allow single-line (basis item) splits.</param>
    /// <returns>Validation result with success status and error message.</returns>
    SplitValidationResult Validate(
        decimal totalAmount,
        IReadOnlyList<SplitLineRequest> lines,
        bool allowSingleLine = false);

    /// <summary>
    /// Gets AI categorization suggestion for a split item.
    /// </summary>
    /// <param name="description">Item description.</param>
    /// <param name="accountId">Account ID for context.</param>
    /// <param name="transactionDate">Transaction date for context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Suggested category ID and name.</returns>
    Task<TransactionSuggestion> CategorizeSplitItemAsync(
        string description,
        Guid accountId,
        DateOnly transactionDate,
        CancellationToken ct = default);

    /// <summary>
    /// Batch categorizes multiple split items using AI.
    /// </summary>
    Task<IReadOnlyList<TransactionSuggestion>> CategorizeSplitBatchAsync(
        IReadOnlyList<SplitLineRequest> items,
        Guid accountId,
        DateOnly transactionDate,
        CancellationToken ct = default,
        IProgress<SplitCategorizationProgress>? progress = null);
}
