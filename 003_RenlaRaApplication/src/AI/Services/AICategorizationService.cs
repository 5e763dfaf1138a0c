/*
 * Single requests and the plain batch go straight to the injected orchestrator. The extended batch
 * overload can instead build temporary chains over subsets of the registered providers: non-cloud
 * providers run first, and only the items they left uncategorized go to a cloud-only chain.
 * Corrections look up the transaction and pass its payee to the optional learning-rules service
 * and XGBoost learner. Status reports each provider's enablement and availability. Every optional
 * dependency is checked for null before use.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Learning;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// The categorization entry point the rest of the program calls. Suggestions come from the
/// provider chain (tier order, early exit on the first suggestion that passes evaluation);
/// corrections feed the learning rules and, when present, the XGBoost learner.
/// </summary>
public class AICategorizationService : IAICategorizationService
{
    /// <summary>
    /// The tier values as int constants, compared with each provider's Tier when the provider list
    /// is split.
    /// </summary>
    private const int LocalLlmTier = (int)AIProviderTier.LocalLLM;
    private const int CloudLlmTier = (int)AIProviderTier.CloudLLM;

    private readonly IProviderChainOrchestrator _orchestrator;
    private readonly IReadOnlyList<IAICategorizationProvider> _providers;
    private readonly ICategorizationEvaluator _evaluator;
    private readonly IOptions<AISettings> _settings;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Kept so each temporary chain built in ChainOver gets its own typed logger.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<AICategorizationService> _logger;
    private readonly ILearningRulesService? _learningRulesService;
    private readonly IXGBoostLearningService? _xgboostLearning;
    private readonly IFriendlyNameExtractor? _friendlyNameExtractor;
    private readonly IWebResearchService? _webResearchService;

    public AICategorizationService(
        IProviderChainOrchestrator orchestrator,
        IEnumerable<IAICategorizationProvider> providers,
        ICategorizationEvaluator evaluator,
        IOptions<AISettings> settings,
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        ILoggerFactory loggerFactory,
        ILearningRulesService? learningRulesService = null,
        IXGBoostLearningService? xgboostLearning = null,
        IFriendlyNameExtractor? friendlyNameExtractor = null,
        IWebResearchService? webResearchService = null)
    {
        _orchestrator = orchestrator;
        // The providers are copied into a list once, so they can be filtered several times per
        // batch.
        _providers = providers.ToList();
        _evaluator = evaluator;
        _settings = settings;
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<AICategorizationService>();
        _learningRulesService = learningRulesService;
        _xgboostLearning = xgboostLearning;
        _friendlyNameExtractor = friendlyNameExtractor;
        _webResearchService = webResearchService;
    }

    public Task<CategorizationSuggestionDto> GetSuggestionAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
        => _orchestrator.ProcessAsync(context, preferExternal: false, ct);

    public async Task<IReadOnlyList<CategorizationSuggestionDto>> GetBatchSuggestionsAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default)
    {
        var results = await _orchestrator.ProcessBatchAsync(contexts, preferExternal: false, progress: null, ct);
        // Each null result becomes CategorizationSuggestionDto.Empty, so callers never see null
        // entries.
        return results.Select(r => r ?? CategorizationSuggestionDto.Empty).ToList();
    }

    /// <summary>
    /// Fast providers are those that run no language model (history, rules, local ML, keywords).
    /// Without <paramref name="useFastProvidersOnly"/> the local LLM joins them; the cloud tier is
    /// only ever asked when <paramref name="useCloudFallback"/> allows it. When both the whole chain
    /// and the cloud are wanted, the standard chain runs in its own tier order.
    /// </summary>
    public async Task<IReadOnlyList<CategorizationSuggestionDto>> GetBatchSuggestionsAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        bool useFastProvidersOnly,
        IProgress<(int completed, int total, string payee, string provider)>? progress,
        bool useCloudFallback = true,
        CancellationToken ct = default)
    {
        // An empty input returns at once without building or running any chain.
        if (contexts.Count == 0)
            return [];

        // Only the default combination (whole chain plus cloud) uses the injected orchestrator.
        // The other three combinations take the split path below.
        if (!useFastProvidersOnly && useCloudFallback)
        {
            var all = await _orchestrator.ProcessBatchAsync(contexts, false, ToChainProgress(progress, 0, contexts.Count), ct);
            return all.Select(r => r ?? CategorizationSuggestionDto.Empty).ToList();
        }

        // Cloud providers are always left out here. The local LLM is also dropped when only fast
        // providers are wanted, so fast mode keeps only the tiers that run no language model.
        var primaryProviders = _providers
            .Where(p => p.Tier != CloudLlmTier && (!useFastProvidersOnly || p.Tier != LocalLlmTier))
            .ToList();
        var primary = await ChainOver(primaryProviders)
            .ProcessBatchAsync(contexts, false, ToChainProgress(progress, 0, contexts.Count), ct);

        var results = primary.Select(r => r ?? CategorizationSuggestionDto.Empty).ToArray();
        // Indices of the items the primary chain left without a category. These indices map
        // fallback results back into results.
        var leftover = Enumerable.Range(0, results.Length).Where(i => !HasCategory(results[i])).ToList();

        _logger.LogInformation(
            "[AICategorization] Batch of {Total}: {Done} categorized without cloud ({Mode}), {Left} left",
            contexts.Count, contexts.Count - leftover.Count,
            useFastProvidersOnly ? "fast providers" : "local providers", leftover.Count);

        var cloudProviders = _providers.Where(p => p.Tier == CloudLlmTier).ToList();
        // The cloud pass is skipped when it is not allowed, when nothing is left, or when no cloud
        // provider is registered. In every one of those cases the primary results are returned as
        // they are.
        if (!useCloudFallback || leftover.Count == 0 || cloudProviders.Count == 0)
            return results;

        // Progress continues from the items already done. With 10 contexts and 3 left over, the
        // cloud chain's first completion is reported as 8 of 10.
        var fallback = await ChainOver(cloudProviders).ProcessBatchAsync(
            leftover.Select(i => contexts[i]).ToList(),
            false,
            ToChainProgress(progress, contexts.Count - leftover.Count, contexts.Count),
            ct);

        // Fallback entry i belongs to leftover[i] because the inputs were built in leftover order.
        // A cloud result without a category never replaces the existing entry.
        for (var i = 0; i < leftover.Count && i < fallback.Count; i++)
        {
            if (fallback[i] is { } suggestion && HasCategory(suggestion))
                results[leftover[i]] = suggestion;
        }

        return results;
    }

    public async Task LearnFromCorrectionAsync(
        Guid transactionId,
        Guid categoryId,
        BusinessType businessType,
        CancellationToken ct = default)
    {
        // When learning from corrections is turned off in settings, the method returns without
        // reading anything.
        if (!_settings.Value.LearnFromCorrections)
            return;

        var transaction = await _transactionRepository.GetByIdAsync(TransactionId.From(transactionId), ct);
        if (transaction is null)
        {
            _logger.LogWarning("[AICategorization] Cannot learn: transaction {TransactionId} not found", transactionId);
            return;
        }

        // The bank's own text is what future transactions will carry, so it is what is learned.
        var payee = !string.IsNullOrWhiteSpace(transaction.PayeeOriginalName)
            ? transaction.PayeeOriginalName
            : transaction.PayeeDisplayName;
        // Without a usable payee text there is nothing to key a rule on, so neither learner runs.
        if (string.IsNullOrWhiteSpace(payee))
            return;

        // This stays null unless the learning-rules service succeeds. A failure is only logged and
        // does not stop the XGBoost step.
        string? learnedKey = null;
        if (_learningRulesService is not null)
        {
            var result = await _learningRulesService.LearnFromCorrectionAsync(payee, categoryId, businessType, ct);
            if (result.Success)
                learnedKey = result.RuleCreated;
            else
                _logger.LogWarning("[AICategorization] Learning rules failed for '{Payee}': {Error}", payee, result.ErrorMessage);
        }

        if (_xgboostLearning is not null)
        {
            var category = await _categoryRepository.GetByIdAsync(CategoryId.From(categoryId), ct);
            // The key is the rule the learning service created or, failing that, the trimmed
            // upper-cased payee, so " Corner Cafe " becomes "CORNER CAFE". Nothing is recorded if
            // the category no longer exists.
            if (category is not null)
                await _xgboostLearning.RecordLearningAsync(learnedKey ?? payee.Trim().ToUpperInvariant(), category.GetFullPath(), ct: ct);
        }
    }

    public async Task<AIServiceStatusDto> GetStatusAsync(CancellationToken ct = default)
    {
        var settings = _settings.Value;
        var statuses = new List<AIProviderStatusDto>();

        foreach (var provider in _providers.OrderBy(p => p.Tier).ThenBy(p => p.Name))
        {
            // A provider counts as enabled only if its own flag and its tier's setting are both
            // on.
            var enabled = provider.IsEnabled && settings.IsTierEnabled(provider.Tier);
            bool available;
            string? message;
            try
            {
                // Availability is only asked of enabled providers. Disabled ones report false
                // without a call.
                available = enabled && await provider.IsAvailableAsync(ct);
                // The message reports the first reason that applies: the provider's own flag, then
                // the tier setting, then the availability result.
                message = !provider.IsEnabled ? "Disabled"
                    : !settings.IsTierEnabled(provider.Tier) ? $"Tier {provider.Tier} disabled in settings"
                    : available ? "Ready" : "Not available";
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A failing availability check marks only that provider unavailable. Cancellation
                // is not caught and ends the whole status call.
                available = false;
                message = $"Availability check failed: {ex.Message}";
            }

            statuses.Add(new AIProviderStatusDto
            {
                Name = provider.Name,
                Tier = provider.Tier,
                IsEnabled = enabled,
                IsAvailable = available,
                StatusMessage = message
            });
        }

        // The service counts as available when at least one provider is. With no providers
        // registered it is unavailable.
        return new AIServiceStatusDto
        {
            IsAvailable = statuses.Any(s => s.IsAvailable),
            Providers = statuses
        };
    }

    public async Task<Dictionary<string, string>> ExtractFriendlyNamesAsync(
        IReadOnlyList<string> rawDescriptions,
        IProgress<(int completed, int total, string description)>? progress = null,
        CancellationToken ct = default)
    {
        if (_friendlyNameExtractor is null)
        {
            _logger.LogWarning("[AICategorization] No friendly-name extractor registered; no names extracted");
            // Without an extractor the caller gets an empty dictionary, not an exception.
            return [];
        }

        return await _friendlyNameExtractor.ExtractFriendlyNamesAsync(rawDescriptions, progress, ct);
    }

    /// <summary>
    /// Each call builds a new orchestrator over the given providers that shares this service's
    /// evaluator, settings and optional web research service.
    /// </summary>
    private ProviderChainOrchestrator ChainOver(IEnumerable<IAICategorizationProvider> providers)
        => new(providers, _evaluator, _settings, _loggerFactory.CreateLogger<ProviderChainOrchestrator>(), _webResearchService);

    /// <summary>
    /// A suggestion counts as categorized if it names an existing category, proposes a new one, or
    /// marks the item as a transfer. Only items with none of these go to the cloud.
    /// </summary>
    private static bool HasCategory(CategorizationSuggestionDto suggestion)
        => suggestion.SuggestedCategoryId is not null || suggestion.IsNewCategorySuggestion || suggestion.IsTransferSuggestion;

    /// <summary>
    /// Passes chain progress on as (completed, total, payee, provider), counting from
    /// <paramref name="offset"/> already-finished items of <paramref name="total"/>.
    /// </summary>
    private static IProgress<ProviderChainProgress>? ToChainProgress(
        IProgress<(int completed, int total, string payee, string provider)>? progress, int offset, int total)
        => progress is null
            ? null
            : new DirectProgress<ProviderChainProgress>(p =>
                progress.Report((offset + p.Completed, total, p.CurrentPayee, p.CurrentProvider)));
}
