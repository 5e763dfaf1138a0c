namespace RenlaRa.Application.Subscriptions.AI;

/// <summary>
/// Runs the registered <see cref="ISubscriptionAIProvider"/>s in order and returns the
/// first successful, available result. Returns null when AI is unconfigured, unavailable,
/// or every provider fails — the caller keeps the rule-based proposal in that case.
/// </summary>
public interface ISubscriptionAIEnrichmentService
{
    /// <summary>
    /// Returns null when no provider gives a usable result, so callers must keep their rule-based
    /// proposal rather than treat null as an error.
    /// </summary>
    Task<SubscriptionAIResult?> EnrichAsync(SubscriptionAIContext context, CancellationToken ct = default);

    /// <summary>
    /// A human-readable summary of the provider chain and which are configured — shown in
    /// the settings UI so the user can see the mode being used.
    /// </summary>
    string GetProviderSummary();
}
