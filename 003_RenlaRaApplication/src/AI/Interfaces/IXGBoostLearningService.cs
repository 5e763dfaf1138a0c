namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Interface for XGBoost-specific continuous learning operations.
/// Handles recording MERCHANT_TRAINING events and triggering XGBoost retraining
/// via the embedding-based MerchantLearningService.
/// </summary>
public interface IXGBoostLearningService
{
    /// <summary>
    /// Records a correction as MERCHANT_TRAINING event and triggers XGBoost + Faiss retraining.
    /// </summary>
    /// <param name="normalizedPayee">The normalized payee/merchant name.</param>
    /// <param name="categoryFullPath">Category path (e.g. "Business: Meals -> Meals").</param>
    /// <param name="confidence">Confidence in this correction (default 0.95 for user corrections).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if learning was recorded and service retrained successfully.</returns>
    Task<bool> RecordLearningAsync(
        string normalizedPayee,
        string categoryFullPath,
        float confidence = 0.95f,
        CancellationToken ct = default);
}
