namespace RenlaRa.Application.Subscriptions.AI;

/// <summary>
/// A single AI backend that can enrich a flagged-subscription candidate.
/// Mirrors the ordered-fallback pattern of <c>StatementExtractor.IOcrProvider</c>: the
/// enrichment service tries each registered provider in order and returns the first
/// successful, available result.
/// </summary>
public interface ISubscriptionAIProvider
{
    /// <summary>Short display name, e.g. "Local (Ollama)" or "Cloud (Anthropic)".</summary>
    string Name { get; }

    /// <summary>True when the provider is configured to run (e.g. has a non-empty model).</summary>
    bool IsEnabled { get; }

    /// <summary>Cheap availability probe (e.g. a reachability check). False when down.</summary>
    Task<bool> IsAvailableAsync(CancellationToken ct = default);

    /// <summary>
    /// Classify the candidate. Returns a populated <see cref="SubscriptionAIResult"/> on
    /// success, or a result with <c>IsFailed</c> true when the response was unusable.
    /// Implementations should not throw for ordinary transport/parse failures.
    /// </summary>
    Task<SubscriptionAIResult> ClassifyAsync(SubscriptionAIContext context, CancellationToken ct = default);
}
