using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Orchestrates the multi-tier AI provider chain for transaction categorization.
/// </summary>
public interface IProviderChainOrchestrator
{
    /// <summary>
    /// Attempts to find a category using a three-phase escalation:
    /// Phase 1 — Fast tiers (50–4): History, Rules, XGBoost, Local LLM in parallel.
    /// Phase 2 — Web search enrichment (opt-in): findings fed to all providers.
    /// Phase 3 — Cloud tiers (3–1) local-first, cloud-fallback per tier.
    /// Returns the first tier that meets its confidence threshold,
    /// falling back to keyword matching (Tier 0).
    /// </summary>
    Task<CategorizationSuggestionDto> ProcessAsync(
        CategorizationContextDto context,
        bool preferExternal = false,
        CancellationToken ct = default);

    /// <summary>
    /// Processes multiple transaction contexts in bulk with internal parallelism.
    /// Auto-detects transfers (Tier 100, 100% confidence) before running the tier chain.
    /// </summary>
    Task<IReadOnlyList<CategorizationSuggestionDto>> ProcessBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        bool preferExternal = false,
        IProgress<ProviderChainProgress>? progress = null,
        CancellationToken ct = default);
}
