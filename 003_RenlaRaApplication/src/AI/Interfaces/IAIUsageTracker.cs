using RenlaRa.Domain.AI;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Tracks AI API usage for cost monitoring.
/// </summary>
public interface IAIUsageTracker
{
    /// <summary>
    /// Records usage from an AI provider.
    /// </summary>
    void TrackUsage(
        string providerName,
        string modelName,
        AIUsageFeature feature,
        int inputTokens,
        int outputTokens);
}
