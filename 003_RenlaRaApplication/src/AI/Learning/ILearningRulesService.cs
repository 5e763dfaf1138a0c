using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Learning;

/// <summary>
/// Service for continuous learning from user corrections.
/// Writes to the in-memory learned cache and records MERCHANT_TRAINING for XGBoost retraining.
/// </summary>
public interface ILearningRulesService
{
    /// <summary>
    /// Learn from a user correction — updates in-memory learned cache (instant) and
    /// records MERCHANT_TRAINING event for embedding/XGBoost retraining (background).
    /// </summary>
    /// <param name="merchantDescription">The merchant/payee description.</param>
    /// <param name="categoryId">The correct category ID chosen by user.</param>
    /// <param name="businessType">The business type.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Learning result with success/failure status for each stage.</returns>
    Task<LearningResult> LearnFromCorrectionAsync(
        string merchantDescription,
        Guid categoryId,
        BusinessType businessType,
        CancellationToken ct = default);

    /// <summary>
    /// Invalidates in-memory caches.
    /// </summary>
    void InvalidateCaches();

    /// <summary>
    /// Gets statistics about learned rules.
    /// </summary>
    Task<(int TotalRules, int WithCategory, int WithoutCategory)> GetStatisticsAsync(CancellationToken ct = default);
}
