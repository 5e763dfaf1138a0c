using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Settings;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Progress event for provider chain categorization.
/// </summary>
/// <param name="Completed">Number of successfully categorized</param>
/// <param name="Total">Total number to process</param>
/// <param name="CurrentPayee">Payee being processed</param>
/// <param name="CurrentProvider">Provider trying</param>
/// <param name="LastResult">Result of last attempt (if any)</param>
/// <param name="LastReason">Reason for last result</param>
public record ProviderChainProgress(
    int Completed,
    int Total,
    string CurrentPayee,
    string CurrentProvider,
    EvaluationResult? LastResult = null,
    string? LastReason = null);

/// <summary>
/// Orchestrates the provider chain for categorization.
/// Implements an early-exit pattern:
/// 1. Try providers in tier order (0→1→3→4→5)
/// 2. If context is insufficient and web research is available, enrich and retry
/// 3. Exit immediately on first PASS (high confidence result)
///
/// KEY PRINCIPLE: Early exit on success prevents redundant API calls.
/// If Rules categorize a transaction, we never hit the LLM.
/// </summary>
public class ProviderChainOrchestrator : IProviderChainOrchestrator
{
    // Provider ordering by tier (lower = preferred)
    private static readonly int[] DefaultTierOrder = [0, 1, 3, 4, 5]; // Rules → Cache → Local(AI) → Hybrid → External
    /// <summary>
    /// Tiers missing from both arrays, such as tier 2, sort after every listed tier.
    /// </summary>
    private static readonly int[] ExternalPreferredTierOrder = [0, 1, 4, 3, 5]; // Rules → Cache → Hybrid → Local → External

    private readonly IReadOnlyList<IAICategorizationProvider> _providers;
    private readonly ICategorizationEvaluator _evaluator;
    private readonly IWebResearchService? _webResearchService;
    private readonly AISettings _settings;
    private readonly ILogger<ProviderChainOrchestrator> _logger;

    public ProviderChainOrchestrator(
        IEnumerable<IAICategorizationProvider> providers,
        ICategorizationEvaluator evaluator,
        IOptions<AISettings> settings,
        ILogger<ProviderChainOrchestrator> logger,
        IWebResearchService? webResearchService = null)
    {
        // The sequence is copied once here, so later changes to the source collection do not
        // affect the chain.
        _providers = providers.ToList();
        _evaluator = evaluator;
        _webResearchService = webResearchService;
        _settings = settings.Value;
        _logger = logger;

        _logger.LogDebug(
            "[Chain] Initialized with {Count} providers: {Providers}",
            _providers.Count,
            string.Join(", ", _providers.Select(p => $"{p.Name}[T{p.Tier}]")));
    }

    /// <summary>
    /// Processes categorization through the provider chain with early-exit on success.
    /// </summary>
    public async Task<CategorizationSuggestionDto> ProcessAsync(
        CategorizationContextDto context,
        bool preferExternal = false,
        CancellationToken ct = default)
    {
        var payee = context.OriginalPayeeName ?? context.PayeeName ?? "Unknown";
        // Used only for logging; zero-amount transactions still go through the full chain.
        var txType = context.Amount < 0 ? "EXPENSE" : context.Amount > 0 ? "INCOME" : "ZERO";

        _logger.LogInformation(
            "[Chain] START: '{Payee}' ({TxType}, {Amount:C})",
            payee, txType, context.Amount);

        // Get the provider order (with optional external preference)
        var orderedProviders = GetOrderedProviders(preferExternal);

        _logger.LogDebug(
            "[Chain] Provider order: {Providers}",
            string.Join(" → ", orderedProviders.Select(p => p.Name)));

        // Track context state for progressive enrichment
        var enrichedContext = context;

        // Counts every provider visited, including those skipped as disabled or unavailable, so
        // the logged attempt number is not the number of calls made.
        var attemptCount = 0;

        foreach (var provider in orderedProviders)
        {
            ct.ThrowIfCancellationRequested();
            attemptCount++;

            // Check if tier is enabled
            if (!_settings.IsTierEnabled(provider.Tier))
            {
                _logger.LogDebug("[Chain] SKIP: {Provider} - Tier {Tier} disabled", provider.Name, provider.Tier);
                continue;
            }

            // Check if provider is available
            try
            {
                var isAvailable = await provider.IsAvailableAsync(ct);
                if (!isAvailable)
                {
                    _logger.LogDebug("[Chain] SKIP: {Provider} - Not available", provider.Name);
                    continue;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Chain] SKIP: {Provider} - Availability check failed", provider.Name);
                continue;
            }

            _logger.LogDebug("[Chain] TRYING: {Provider} for '{Payee}'...", provider.Name, payee);

            // Try the provider
            CategorizationSuggestionDto result;
            try
            {
                // enrichedContext starts as the caller's context and is replaced only after a
                // failed evaluation, so providers earlier in the order never see the web research.
                result = await provider.CategorizeAsync(enrichedContext, ct);
            }
            catch (OperationCanceledException)
            {
                // Swallowing this also swallows caller cancellation during the call; the check at
                // the top of the next iteration then throws.
                _logger.LogWarning("[Chain] FAIL: {Provider} - Timeout for '{Payee}'", provider.Name, payee);
                continue;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Chain] FAIL: {Provider} - Error for '{Payee}': {Message}",
                    provider.Name, payee, ex.Message);
                continue;
            }

            // Evaluate the result
            var outcome = await _evaluator.EvaluateAsync(result, context, _settings.MinConfidenceThreshold, ct);

            // EARLY EXIT: If passed, exit immediately
            if (outcome.IsPass)
            {
                _logger.LogInformation(
                    "[Chain] PASS: '{Payee}' → '{Category}' @ {Confidence:P0} via {Provider} (attempt {Attempt})",
                    payee, outcome.Suggestion.SuggestedCategoryFullPath ?? outcome.Suggestion.SuggestedCategoryName,
                    outcome.Suggestion.Confidence, provider.Name, attemptCount);

                return outcome.Suggestion;
            }

            // Log why it failed
            _logger.LogDebug(
                "[Chain] FAIL: {Provider} for '{Payee}' - {Result}: {Reason}",
                provider.Name, payee, outcome.Result, outcome.Reason);

            // AGENTIC RETRY: If evaluation says context is the problem, try to enrich
            if (outcome.Result == EvaluationResult.FailGuardrailBlocked ||
                outcome.Result == EvaluationResult.FailLowConfidence ||
                outcome.Result == EvaluationResult.FailCategoryNotFound)
            {
                // Try web research if available and not already attempted
                if (_webResearchService?.IsAvailable == true && !enrichedContext.HasWebResearch)
                {
                    // HasWebResearch is set only when research succeeds, so a failed lookup is
                    // retried after each later failing provider.
                    enrichedContext = await TryEnrichContextAsync(enrichedContext, ct);
                }
            }
        }

        _logger.LogWarning(
            "[Chain] EXHAUSTED: No provider could categorize '{Payee}' after {Attempts} attempts",
            payee, attemptCount);
        // Returned when every provider was skipped, failed or did not pass, including when no
        // providers are enabled.
        return CategorizationSuggestionDto.Empty;
    }

    /// <summary>
    /// Processes multiple transactions through the provider chain.
    /// Each provider processes all still-uncategorized transactions before moving to the next tier.
    /// </summary>
    public async Task<IReadOnlyList<CategorizationSuggestionDto>> ProcessBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        bool preferExternal = false,
        IProgress<ProviderChainProgress>? progress = null,
        CancellationToken ct = default)
    {
        if (contexts.Count == 0)
            return [];

        _logger.LogInformation(
            "[Chain] BATCH START: {Count} transactions (PreferExternal={Prefer})",
            contexts.Count, preferExternal);

        // Track results and which still need categorization
        var results = new CategorizationSuggestionDto[contexts.Count];
        // Positions into contexts; each pass keeps only the positions that have not passed, in
        // their original order.
        var uncategorizedIndices = Enumerable.Range(0, contexts.Count).ToList();
        var completed = 0;

        // Get ordered providers
        var orderedProviders = GetOrderedProviders(preferExternal);

        foreach (var provider in orderedProviders)
        {
            ct.ThrowIfCancellationRequested();

            if (uncategorizedIndices.Count == 0)
                break;

            // Check if tier is enabled
            if (!_settings.IsTierEnabled(provider.Tier))
            {
                _logger.LogDebug("[Chain] SKIP: {Provider} - Tier {Tier} disabled", provider.Name, provider.Tier);
                continue;
            }

            // Check if provider is available
            try
            {
                var isAvailable = await provider.IsAvailableAsync(ct);
                if (!isAvailable)
                {
                    _logger.LogDebug("[Chain] SKIP: {Provider} - Not available", provider.Name);
                    continue;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Chain] SKIP: {Provider} - Availability check failed", provider.Name);
                continue;
            }

            _logger.LogInformation(
                "[Chain] BATCH: Trying {Provider} for {Count} uncategorized transactions",
                provider.Name, uncategorizedIndices.Count);

            // Build context list for uncategorized transactions
            var uncategorizedContexts = uncategorizedIndices
                .Select(i => contexts[i])
                .ToList();

            // Process batch with this provider
            IReadOnlyList<CategorizationSuggestionDto> batchResults;
            try
            {
                if (provider.SupportsBatchProcessing)
                {
                    // The batch result is matched to inputs by position, so a provider must return
                    // results in input order.
                    batchResults = await provider.CategorizeBatchAsync(uncategorizedContexts, ct);
                }
                else
                {
                    // Sequential fallback
                    var sequentialResults = new List<CategorizationSuggestionDto>();
                    foreach (var ctx in uncategorizedContexts)
                    {
                        ct.ThrowIfCancellationRequested();
                        progress?.Report(new ProviderChainProgress(
                            completed, contexts.Count,
                            ctx.PayeeName ?? "Unknown", provider.Name));

                        try
                        {
                            var result = await provider.CategorizeAsync(ctx, ct);
                            sequentialResults.Add(result);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "[Chain] Error from {Provider} for '{Payee}'",
                                provider.Name, ctx.PayeeName);
                            // An Empty placeholder keeps this list aligned one-to-one with
                            // uncategorizedContexts.
                            sequentialResults.Add(CategorizationSuggestionDto.Empty);
                        }
                    }
                    batchResults = sequentialResults;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[Chain] Batch processing failed for {Provider}", provider.Name);
                continue;
            }

            // Evaluate results and filter out the passing ones
            var stillUncategorized = new List<int>();
            // If a provider returns fewer results than inputs, the unmatched transactions are
            // kept in stillUncategorized for the next provider.
            for (var i = 0; i < batchResults.Count && i < uncategorizedIndices.Count; i++)
            {
                var originalIndex = uncategorizedIndices[i];
                var context = contexts[originalIndex];
                var result = batchResults[i];

                // Each result is evaluated against the original context; batch mode does no web
                // research enrichment.
                var outcome = await _evaluator.EvaluateAsync(result, context, _settings.MinConfidenceThreshold, ct);

                if (outcome.IsPass)
                {
                    results[originalIndex] = outcome.Suggestion;
                    completed++;

                    progress?.Report(new ProviderChainProgress(
                        completed, contexts.Count,
                        context.PayeeName ?? "Unknown", provider.Name,
                        EvaluationResult.Pass, "Categorized"));
                }
                else
                {
                    stillUncategorized.Add(originalIndex);

                    progress?.Report(new ProviderChainProgress(
                        completed, contexts.Count,
                        context.PayeeName ?? "Unknown", provider.Name,
                        outcome.Result, outcome.Reason));
                }
            }

            stillUncategorized.AddRange(uncategorizedIndices.Skip(batchResults.Count));

            // The next provider sees only what this one failed on, so every passing transaction is
            // sent to one provider at most.
            uncategorizedIndices = stillUncategorized;

            _logger.LogInformation(
                "[Chain] BATCH: {Provider} categorized {Categorized}, {Remaining} still uncategorized",
                provider.Name, uncategorizedContexts.Count - stillUncategorized.Count, stillUncategorized.Count);
        }

        // Fill remaining unprocessed transactions with empty result
        foreach (var index in uncategorizedIndices)
        {
            // Leftover transactions get Empty.
            results[index] = CategorizationSuggestionDto.Empty;
        }

        _logger.LogInformation(
            "[Chain] BATCH COMPLETE: {Categorized}/{Total} categorized ({Percent:P0})",
            completed, contexts.Count, contexts.Count > 0 ? (decimal)completed / contexts.Count : 0);

        return results;
    }

    /// <summary>
    /// Gets providers ordered by tier preference.
    /// </summary>
    private List<IAICategorizationProvider> GetOrderedProviders(bool preferExternal)
    {
        var tierOrder = preferExternal ? ExternalPreferredTierOrder : DefaultTierOrder;

        return _providers
            .Where(p => p.IsEnabled)
            .OrderBy(p => 
            {
                // For preferExternal, tier 4 lands at index 2 and tier 3 at index 3, so Hybrid
                // runs before Local.
                var index = Array.IndexOf(tierOrder, p.Tier);
                return index == -1 ? 99 : index;
            })
            .ThenBy(p => p.Name) // Secondary sort by name for consistency
            .ToList();
    }

    /// <summary>
    /// Attempts to enrich context with web research data.
    /// Returns the original context if enrichment is not available or fails.
    /// </summary>
    private async Task<CategorizationContextDto> TryEnrichContextAsync(
        CategorizationContextDto context,
        CancellationToken ct)
    {
        // Called only after IsAvailable was checked, but checked again here because it can change
        // between calls.
        if (_webResearchService == null || !_webResearchService.IsAvailable)
            return context;

        try
        {
            var payee = context.OriginalPayeeName ?? context.PayeeName ?? "";
            _logger.LogDebug("[Chain] Enriching '{Payee}' with web research...", payee);

            var research = await _webResearchService.ResearchPayeeAsync(payee, ct);
            if (research.Success && !string.IsNullOrEmpty(research.BusinessDescription))
            {
                _logger.LogDebug(
                    "[Chain] Enriched '{Payee}': Type={Type}, Industry={Industry}",
                    payee, research.BusinessType, research.Industry);

                // A with-copy leaves the caller's context unchanged.
                return context with
                {
                    HasWebResearch = true,
                    WebResearchDescription = research.BusinessDescription,
                    WebResearchBusinessType = research.BusinessType,
                    WebResearchIndustry = research.Industry
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[Chain] Web research failed for '{Payee}'", context.PayeeName);
        }

        // Research that succeeds without a description is treated like a failure.
        return context;
    }
}
