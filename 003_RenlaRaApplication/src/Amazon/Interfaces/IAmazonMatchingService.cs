using RenlaRa.Application.Amazon.DTOs;
using AmazonDTO = RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Interfaces;

/// <summary>
/// Service for finding matching transactions for Amazon order captures.
/// Deprecated — use IAmazonOrderMatchingService for all new code.
/// </summary>
[Obsolete("Use IAmazonOrderMatchingService instead")]
public interface IAmazonMatchingService
{
    /// <summary>
    /// Finds potential matching transactions for an Amazon capture.
    /// </summary>
    /// <param name="captureId">The capture ID to find matches for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Match results with confidence scores.</returns>
    Task<AmazonDTO.AmazonMatchResult> FindMatchesAsync(
        Guid captureId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records a match between a capture and a transaction.
    /// </summary>
    /// <param name="captureId">The capture ID.</param>
    /// <param name="transactionId">The transaction ID to match.</param>
    /// <param name="confidence">Match confidence score (0-100).</param>
    /// <param name="notes">Optional notes about the match.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task RecordMatchAsync(
        Guid captureId,
        Guid transactionId,
        int confidence,
        string? notes = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the match for a capture.
    /// </summary>
    Task ClearMatchAsync(
        Guid captureId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a split transaction from the captured data and matched transaction.
    /// </summary>
    /// <param name="captureId">The capture ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The created or updated transaction ID.</returns>
    Task<Guid> CreateSplitTransactionAsync(
        Guid captureId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Auto-matches all unmatched captures that have high-confidence matches.
    /// </summary>
    /// <param name="minimumConfidence">Minimum confidence threshold for auto-matching.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Number of captures auto-matched.</returns>
    Task<int> AutoMatchUnmatchedCapturesAsync(
        int minimumConfidence = 80,
        CancellationToken cancellationToken = default);
}
