using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Desktop.Services.Banking;

/// <summary>
/// Builds display strings for which AI providers will be consulted per tier.
/// </summary>
public static class AIPipelineDisplayFormatter
{
    private const int LocalLlmTier = 3;
    private const int CloudLlmTier = 4;

    /// <param name="preferCloudOverLocal">
    /// When true, cloud LLM is tried before local LLM at the same tier.
    /// </param>
    public static string FormatEffectivePipeline(
        IReadOnlyList<AIProviderStatusDto> providers,
        bool preferCloudOverLocal)
    {
        // Only enabled and available providers appear; sorting by tier puts rule and history style
        // helpers ahead of any LLM in the joined text.
        var ordered = providers
            .Where(p => p.IsEnabled && p.IsAvailable)
            .OrderBy(p => p.Tier)
            .ToList();

        var parts = new List<string>();
        var prefix = ordered.Where(p => p.Tier < LocalLlmTier).Select(p => p.Name).ToList();
        if (prefix.Count > 0)
            parts.Add(string.Join(" → ", prefix));

        var local = ordered.Where(p => p.Tier == LocalLlmTier).Select(p => p.Name).ToList();
        var cloud = ordered.Where(p => p.Tier == CloudLlmTier).Select(p => p.Name).ToList();

        // Only one LLM tier is shown, and the other is the fallback only when the preferred one
        // has no available provider.
        var llmTier = preferCloudOverLocal
            ? (cloud.Count > 0 ? cloud : local)
            : (local.Count > 0 ? local : cloud);

        if (llmTier.Count > 0)
            parts.Add(string.Join(", ", llmTier));

        // Example: tiers 1 and 2 plus two cloud providers give "A → B → C, D"; an empty list gives
        // the fallback message.
        return parts.Count > 0
            ? string.Join(" → ", parts)
            : "No AI providers available";
    }
}
