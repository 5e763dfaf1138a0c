using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.AI;

/// <summary>
/// Repository for AI usage records.
/// </summary>
public interface IAIUsageRepository : IRepository<AIUsageRecord, AIUsageRecordId>
{
    /// <summary>
    /// Gets usage records within a date range.
    /// </summary>
    /// <param name="start">The start of the range (inclusive, UTC).</param>
    /// <param name="end">The end of the range (exclusive, UTC).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A read-only list of matching records.</returns>
    Task<IReadOnlyList<AIUsageRecord>> GetByDateRangeAsync(
        DateTime start,
        DateTime end,
        CancellationToken ct = default);
}

/// <summary>
/// Repository for AI operational settings (singleton record).
/// </summary>
public interface IAISettingsRepository
{
    /// <summary>
    /// Gets the current AI settings, creating defaults if none exist.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The AI settings record.</returns>
    Task<AISettings> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the AI settings.
    /// </summary>
    /// <param name="settings">The updated settings.</param>
    void Update(AISettings settings);
}
