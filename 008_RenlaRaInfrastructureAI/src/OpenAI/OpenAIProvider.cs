/*
 * Turns transaction contexts into category suggestions by sending prompts through an OpenAI-backed
 * service, either one context at a time or in chunks of 25. Both paths load categories and
 * accounts through five-minute caches guarded by one semaphore. They keep only non-system leaf
 * paths that survive the excluded prefixes, build a prompt, and validate the reply against those
 * same lists. They then apply a fixed 0.70 confidence floor and map the suggested path back to a
 * stored category through ResolveCategoryId and FindBestCategoryMatch. Exceptions are caught and
 * turned into empty suggestions, and the single path also writes an audit record for every outcome
 * when an audit logger is present.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Prompting.Models;
using RenlaRa.Application.AI.Providers;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.AI.OpenAI;

/// <summary>
/// OpenAI-based categorization provider using ChatGPT API.
/// </summary>
public class OpenAIProvider : AICategorizationProviderBase
{
    private readonly IOpenAIService _openAIService;
    private readonly OpenAISettings _settings;
    /// <summary>
    /// Category source for GetCategoriesAsync; every category it returns feeds both the leaf list
    /// sent to the model and the later path-to-category resolution.
    /// </summary>
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Optional; when the constructor gets null, GetAccountsAsync returns an empty list and the
    /// prompt carries no account names.
    /// </summary>
    private readonly IAccountRepository _accountRepository;
    private readonly IPromptBuilder _promptBuilder;
    private readonly ICategorizationValidator _validator;
    /// <summary>
    /// Optional override source for IsEnabled; when present it replaces the static Enabled flag
    /// entirely.
    /// </summary>
    private readonly IChatAISettingsProvider _settingsProvider;
    /// <summary>
    /// Optional; every audit call uses the null-conditional operator, so omitting it silences
    /// auditing without affecting results.
    /// </summary>
    private readonly ICategoryAuditLogger _auditLogger;

    /// <summary>
    /// Per-instance snapshot of all categories, valid until _cacheExpiry; null until the first
    /// successful load.
    /// </summary>
    private IReadOnlyList<Domain.Categorization.Category>? _categoriesCache;
    private IReadOnlyList<Account>? _accountsCache;
    private DateTime _cacheExpiry = DateTime.MinValue;
    /// <summary>
    /// Expiry for the account snapshot, kept separate so accounts and categories reload on their
    /// own schedules.
    /// </summary>
    private DateTime _accountsCacheExpiry = DateTime.MinValue;
    /// <summary>
    /// Single-slot lock shared by both cache loaders, so a category reload and an account reload
    /// never run at the same time.
    /// </summary>
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    /// <summary>
    /// Hard floor for OpenAI results: anything the model itself rates below this confidence
    /// is rejected regardless of how a caller configures `MinimumConfidence` thresholds.
    /// Prevents downstream systems from receiving low-quality categorizations that should
    /// have been caught during validation.
    /// </summary>
    private static readonly decimal MinConfidenceFloor = 0.70m;

    /// <summary>
    /// Hides the base member; the batch path uses this value as its chunk size, so each request to
    /// the model carries at most 25 contexts.
    /// </summary>
    private new const int MaxBatchSize = 25;

    /// <summary>
    /// Only the first six arguments are required; the last three may be omitted, and the members
    /// that use them check for null.
    /// </summary>
    public OpenAIProvider(
        IOpenAIService openAIService,
        IOptions<OpenAISettings> settings,
        ICategoryRepository categoryRepository,
        IPromptBuilder promptBuilder,
        ICategorizationValidator validator,
        ILogger<OpenAIProvider> logger,
        IChatAISettingsProvider? settingsProvider = null,
        IAccountRepository? accountRepository = null,
        ICategoryAuditLogger? auditLogger = null)
        : base(logger)
    {
        _openAIService = openAIService;
        _settings = settings.Value;
        _categoryRepository = categoryRepository;
        _promptBuilder = promptBuilder;
        _validator = validator;
        _settingsProvider = settingsProvider;
        _accountRepository = accountRepository;
        _auditLogger = auditLogger;
    }

    /// <inheritdoc />
    public override string Name => "OpenAI ChatGPT";

    /// <inheritdoc />
    public override int Tier => 4;

    /// <inheritdoc />
    public override bool SupportsBatchProcessing => true;

    /// <inheritdoc />
    public override bool IsEnabled
    {
        get
        {
            // Check settings provider first (app.db overrides)
            if (_settingsProvider != null)
            {
                // When a settings provider exists its answer is final, even if the static settings
                // disable the provider.
                return _settingsProvider.IsOpenAIConfigured;
            }

            // Fallback to static settings
            return _settings.Enabled;
        }
    }

    /// <inheritdoc />
    public override async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        // Checks local flags before calling TestConnectionAsync, so a disabled or unconfigured
        // provider never makes a network call here.
        if (!IsEnabled || !_openAIService.IsConfigured)
        {
            return false;
        }

        return await _openAIService.TestConnectionAsync(ct);
    }

    /// <inheritdoc />
    public override async Task<CategorizationSuggestionDto?> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        // These are declared outside the try so every catch block can report elapsed time, the
        // prompts built so far and any raw response; the prompts stay empty and the response stays
        // null if the failure comes earlier.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        string? response = null;
        string systemPrompt = "";
        string userPrompt = "";

        try
        {
            // Both lists come from the caches, so repeated calls within five minutes do not hit
            // the repositories.
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Filter to LEAF categories only - parent categories have sub-categories and cannot be directly assigned
            var parentIds = categories
                .Where(c => c.ParentId != null)
                .Select(c => c.ParentId!.Value)
                .ToHashSet();

            // A category is a leaf when its Id never appears as another category's ParentId. For
            // example, with Food (Id 1) and Groceries (ParentId 1), only Groceries' full path is
            // kept; system categories are dropped as well.
            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Apply Payee Buckets: filter out categories whose full path starts with any excluded prefix
            // (e.g., "Identity:transfer" for giro-account payees) so that all string matchers inherit
            // the filtering automatically. We match on the prefix followed by ':' to avoid false
            // positives (e.g., "Identity:transfer" must not match "Identity:transferXYZ").
            var excludedPrefixes = context.ExcludedCategoryPrefixes;
            // A null or empty prefix list leaves the leaf list unchanged. A path exactly equal to
            // a prefix survives, because the comparison requires the trailing colon.
            if (excludedPrefixes != null && excludedPrefixes.Count > 0)
            {
                leafCategories = leafCategories
                    .Where(path => !excludedPrefixes.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            // Inactive accounts are omitted so the model cannot suggest them.
            var accountNames = accounts.Where(a => a.IsActive).Select(a => a.Name).ToList();

            Logger.LogDebug("[OpenAI] Filtered to {LeafCount} leaf categories from {TotalCount} total",
                leafCategories.Count, categories.Count);

            // The filtered leaf list built here is also handed to the validator below, so the
            // model is checked only against the names it was offered.
            var prompt = _promptBuilder.BuildCategorizationPrompt(context, leafCategories, accountNames, PromptMode.CloudSmart);
            systemPrompt = prompt.SystemMessage;
            userPrompt = prompt.UserMessage;

            // Add conflict summary if available
            if (!string.IsNullOrEmpty(context.ConflictSummary))
            {
                // Extra context is appended after the builder's output: the conflict summary
                // first, then the session payees.
                userPrompt += $"\n\n{context.ConflictSummary}";
            }

            // BUCKET 3: Add session-resolved payees context
            if (context.SessionResolvedPayees != null && context.SessionResolvedPayees.Count > 0)
            {
                userPrompt += "\n\nSimilar payees already categorized in this session:";
                foreach (var (payee, category) in context.SessionResolvedPayees)
                {
                    // Each previously resolved payee goes on its own indented line, as a quoted
                    // payee followed by an arrow and its category.
                    userPrompt += $"\n  - \"{payee}\" → {category}";
                }
            }

            Logger.LogDebug("Sending categorization request to OpenAI");

            // Assigned to the outer variable before validation, so failure audits and exception
            // handlers can include the raw reply.
            response = await _openAIService.GenerateAsync(systemPrompt, userPrompt, ct);

            // Validation fails when IsValid is false or when no Suggestion is produced; both cases
            // log the validator's reason and return an empty suggestion.
            var validationResult = _validator.Validate(response, leafCategories, accountNames, Name, Tier);
            if (!validationResult.IsValid || validationResult.Suggestion == null)
            {
                Logger.LogDebug("[OpenAI] Validation failed: {Reason}", validationResult.ErrorReason);
                stopwatch.Stop();
                _auditLogger?.LogLLMRequest(
                    providerName: Name,
                    payeeName: context.PayeeName,
                    systemPrompt: systemPrompt,
                    userPrompt: userPrompt,
                    rawResponse: response,
                    success: false,
                    suggestedCategory: null,
                    confidenceScore: 0m,
                    reasoning: null,
                    error: validationResult.ErrorReason,
                    latency: stopwatch.Elapsed);
                // Empty suggestions come from the base class; callers get a result object rather
                // than null or an exception.
                return CreateEmptySuggestion();
            }

            var suggestion = validationResult.Suggestion;

            // Hard confidence floor: reject anything below 70%.
            // Catches cases where MinimumConfidence was set suspiciously low (e.g., from cached settings)
            // and ensures downstream consumers never see low-quality categorizations.
            if (suggestion.Confidence < MinConfidenceFloor)
            {
                // The floor applies after validation; for example, a validated suggestion at 0.65
                // is audited with its category and reasoning but still returned empty.
                Logger.LogDebug("Confidence {Confidence:P0} below floor {Floor:P0} for '{Payee}', returning empty",
                    suggestion.Confidence, MinConfidenceFloor, context.PayeeName);
                stopwatch.Stop();
                _auditLogger?.LogLLMRequest(
                    providerName: Name,
                    payeeName: context.PayeeName,
                    systemPrompt: systemPrompt,
                    userPrompt: userPrompt,
                    rawResponse: response,
                    success: false,
                    suggestedCategory: suggestion.SuggestedCategoryFullPath,
                    confidenceScore: suggestion.Confidence,
                    reasoning: suggestion.Reasoning,
                    error: $"Confidence {suggestion.Confidence:P0} below floor {MinConfidenceFloor:P0}",
                    latency: stopwatch.Elapsed);
                return CreateEmptySuggestion();
            }

            // BUCKET 7: Use ResolveCategoryId which has fallback logic for split subcategories
            var resolvedCategoryBeforeResolution = suggestion.SuggestedCategoryFullPath;
            // Resolution searches the full loaded category list, not the filtered leaf paths, and
            // may replace the path, name and id with stored values.
            var resolvedSuggestion = ResolveCategoryId(suggestion, categories);
            // Stopped after resolution, so the audited latency covers the request, validation and
            // matching.
            stopwatch.Stop();

            // Log successful categorization
            _auditLogger?.LogLLMRequest(
                providerName: Name,
                payeeName: context.PayeeName,
                systemPrompt: systemPrompt,
                userPrompt: userPrompt,
                rawResponse: response,
                success: true,
                suggestedCategory: resolvedSuggestion.SuggestedCategoryFullPath,
                confidenceScore: resolvedSuggestion.Confidence,
                reasoning: resolvedSuggestion.Reasoning,
                error: null,
                latency: stopwatch.Elapsed);

            // Log category resolution if it changed
            if (resolvedCategoryBeforeResolution != resolvedSuggestion.SuggestedCategoryFullPath)
            {
                // Written only when resolution changed the path; a null path on either side is
                // logged as an empty string, and success means a category id was found.
                _auditLogger?.LogCategoryResolution(
                    llmCategory: resolvedCategoryBeforeResolution ?? "",
                    resolvedCategory: resolvedSuggestion.SuggestedCategoryFullPath ?? "",
                    resolvedCategoryId: resolvedSuggestion.SuggestedCategoryId,
                    fuzzyThreshold: 1.0m, // Category matching threshold
                    resolutionSucceeded: resolvedSuggestion.SuggestedCategoryId != null);
            }

            Logger.LogInformation(
                "OpenAI categorized '{Payee}' as '{Category}' with confidence {Confidence:P0}",
                context.PayeeName, resolvedSuggestion.SuggestedCategoryName ?? "Unknown", resolvedSuggestion.Confidence);

            return resolvedSuggestion;
        }
        catch (TimeoutException ex)
        {
            // Timeouts are logged as warnings and audited with a "Timeout:" prefix; every other
            // exception falls through to the general handler.
            Logger.LogWarning(ex, "OpenAI categorization timed out for '{Payee}'", context.PayeeName);
            stopwatch.Stop();
            _auditLogger?.LogLLMRequest(
                providerName: Name,
                payeeName: context.PayeeName,
                systemPrompt: systemPrompt,
                userPrompt: userPrompt,
                rawResponse: response,
                success: false,
                suggestedCategory: null,
                confidenceScore: 0m,
                reasoning: null,
                error: $"Timeout: {ex.Message}",
                latency: stopwatch.Elapsed);
            return CreateEmptySuggestion();
        }
        catch (Exception ex)
        {
            // Any other failure lands here, including cancellation raised by the cache loaders or
            // the service, and yields an empty suggestion instead of propagating.
            Logger.LogError(ex, "Error during OpenAI categorization for '{Payee}'", context.PayeeName);
            stopwatch.Stop();
            _auditLogger?.LogLLMRequest(
                providerName: Name,
                payeeName: context.PayeeName,
                systemPrompt: systemPrompt,
                userPrompt: userPrompt,
                rawResponse: response,
                success: false,
                suggestedCategory: null,
                confidenceScore: 0m,
                reasoning: null,
                error: $"Error: {ex.Message}",
                latency: stopwatch.Elapsed);
            return CreateEmptySuggestion();
        }
    }

    /// <inheritdoc />
    public override async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // An empty input returns at once, without loading categories or accounts.
        if (contexts.Count == 0)
        {
            return Array.Empty<CategorizationSuggestionDto>();
        }

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Filter to LEAF categories only - parent categories have sub-categories and cannot be directly assigned
            var parentIds = categories
                .Where(c => c.ParentId != null)
                .Select(c => c.ParentId!.Value)
                .ToHashSet();

            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Use the first context as representative for Payee Bucket filtering. Batches are
            // grouped by caller into groups sharing the same exclusion profile (see
            // CategorizationService.CategorizeBatchAsync), so all contexts in a single batch
            // should carry identical prefixes. Filtering on contexts[0] therefore applies
            // correctly to the whole batch without redundantly evaluating every context.
            var excludedPrefixes = contexts[0].ExcludedCategoryPrefixes;
            // The prefixes from contexts[0] are applied to the whole batch, with the same rules as
            // the single path.
            if (excludedPrefixes != null && excludedPrefixes.Count > 0)
            {
                leafCategories = leafCategories
                    .Where(path => !excludedPrefixes.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var accountNames = accounts.Where(a => a.IsActive).Select(a => a.Name).ToList();

            Logger.LogDebug("[OpenAI] Batch: Filtered to {LeafCount} leaf categories from {TotalCount} total",
                leafCategories.Count, categories.Count);

            // Results are stored by original position, so output order matches input order
            // whatever happens to individual chunks.
            var results = new CategorizationSuggestionDto[contexts.Count];
            // Each context is paired with its input index before chunking. For example, 60
            // contexts become chunks of 25, 25 and 10, covering indices 0–24, 25–49 and 50–59.
            var batches = contexts.Select((ctx, idx) => (Context: ctx, Index: idx))
                .Chunk(MaxBatchSize)
                .ToList();

            var totalBatches = batches.Count;
            var batchNum = 0;
            var itemsProcessed = 0;

            foreach (var batch in batches)
            {
                // Checked once per chunk; throwing here reaches the outer catch, which discards
                // finished chunks and returns all-empty results.
                ct.ThrowIfCancellationRequested();

                var batchContexts = batch.Select(b => b.Context).ToList();
                var batchIndices = batch.Select(b => b.Index).ToList();

                Logger.LogDebug("Processing OpenAI batch of {Count} transactions", batchContexts.Count);

                try
                {
                    // Pass Categorize mode (full list) - OpenAI will return appropriate suggestions
                    var prompt = _promptBuilder.BuildBatchPrompt(batchContexts, leafCategories, accountNames, PromptMode.CloudSmart);
                    // One model request per chunk, with the chunk's contexts in a single prompt.
                    var response = await _openAIService.GenerateAsync(prompt.SystemMessage, prompt.UserMessage, ct);

                    // The expected count lets the validator align its results with the chunk; the
                    // loop below trusts them positionally.
                    var validationResults = _validator.ValidateBatch(
                        response,
                        batchContexts.Count,
                        leafCategories,
                        accountNames,
                        Name,
                        Tier);

                    // Index suggestions back to original positions
                    for (var i = 0; i < validationResults.Length && i < batchIndices.Count; i++)
                    {
                        // A missing suggestion becomes empty, and then faces the same floor check
                        // as any other.
                        var suggestion = validationResults[i].Suggestion ?? CreateEmptySuggestion();

                        // Hard confidence floor: reject below 70%, regardless of MinimumConfidence tier setting.
                        // Same rationale as CategorizeAsync - prevents low-quality categorizations from
                        // reaching downstream systems via batch path.
                        if (suggestion.Confidence < MinConfidenceFloor)
                        {
                            suggestion = CreateEmptySuggestion();
                        }
                        else
                        {
                            // BUCKET 6: Apply ResolveCategoryId to batch results for proper category matching
                            suggestion = ResolveCategoryId(suggestion, categories);
                        }

                        // Mapped back through batchIndices, so position i in this chunk lands at
                        // its original input index.
                        results[batchIndices[i]] = suggestion;
                    }

                    // Fill in any remaining indices with empty suggestions
                    for (var i = validationResults.Length; i < batchIndices.Count; i++)
                    {
                        // Covers short replies. For example, a chunk of 25 with 22 validation
                        // results leaves slots 22–24 empty; surplus results beyond the chunk size
                        // are ignored by the loop bound above.
                        results[batchIndices[i]] = CreateEmptySuggestion();
                    }

                    Logger.LogInformation(
                        "OpenAI batch processed {Count} transactions",
                        batchContexts.Count);
                }
                catch (Exception ex)
                {
                    // A failure only blanks this chunk; later chunks are still attempted,
                    // including after a cancellation raised inside the request, until the next
                    // cancellation check.
                    Logger.LogWarning(ex, "OpenAI batch failed, filling with empty suggestions");
                    foreach (var idx in batchIndices)
                    {
                        results[idx] = CreateEmptySuggestion();
                    }
                }

                batchNum++;
                itemsProcessed += batchContexts.Count;
                // Reports chunks finished, total chunks and, in the retriesUsed slot, the running
                // count of items processed.
                progress?.Report((batchNum, totalBatches, itemsProcessed));
            }

            return results;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during OpenAI batch categorization");
            // A failure outside the chunk loop, such as a cache load, returns one empty suggestion
            // per input context.
            return contexts.Select(_ => CreateEmptySuggestion()).ToList();
        }
    }

    /// <summary>
    /// Transfer and new-category suggestions, and those with a blank path, pass through untouched.
    /// On a match, the id, name and full path are replaced with the stored category's values,
    /// fixing casing. Without a match, the suggestion keeps its path and is flagged as a new
    /// category.
    /// </summary>
    private CategorizationSuggestionDto ResolveCategoryId(
        CategorizationSuggestionDto suggestion,
        IReadOnlyList<Domain.Categorization.Category> categories)
    {
        if (suggestion.IsTransferSuggestion || suggestion.IsNewCategorySuggestion)
        {
            return suggestion;
        }

        if (string.IsNullOrEmpty(suggestion.SuggestedCategoryFullPath))
        {
            return suggestion;
        }

        var match = FindBestCategoryMatch(suggestion.SuggestedCategoryFullPath, categories);
        if (match != null)
        {
            return suggestion with
            {
                SuggestedCategoryId = match.Id.Value,
                SuggestedCategoryName = match.Name,
                SuggestedCategoryFullPath = match.GetFullPath()
            };
        }

        // Return as new category suggestion when no match found
        return suggestion with { IsNewCategorySuggestion = true };
    }

    /// <summary>
    /// Tries increasingly loose matches in a fixed order and returns the first hit. Each stage
    /// takes the first category in list order, so repository order settles ties between equally
    /// matching categories.
    /// </summary>
    private Domain.Categorization.Category? FindBestCategoryMatch(
        string categoryPath,
        IReadOnlyList<Domain.Categorization.Category> categories)
    {
        // A blank path or an empty category list returns null, which ResolveCategoryId turns into
        // a new-category suggestion.
        if (string.IsNullOrWhiteSpace(categoryPath) || categories.Count == 0)
        {
            return null;
        }

        // Exact match first (case-insensitive)
        var exactMatch = categories.FirstOrDefault(c =>
            c.GetFullPath().Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
        {
            return exactMatch;
        }

        // Fallback to leaf name match
        var nameMatch = categories.FirstOrDefault(c =>
            c.Name.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (nameMatch != null)
        {
            return nameMatch;
        }

        // BUCKET 7: Handle "Parent:Child" format by matching against child category names
        if (categoryPath.Contains(':'))
        {
            // With at most two parts, "A:B:C" yields parent "A" and child "B:C". That pair matches
            // only a child literally named "B:C", so such paths usually fall to the last-segment
            // stage, which tries "C".
            var separatorParts = categoryPath.Split(':', 2);
            if (separatorParts.Length == 2)
            {
                var parentName = separatorParts[0].Trim();
                var childName = separatorParts[1].Trim();

                // Find parent category by name
                var parent = categories.FirstOrDefault(c =>
                    c.ParentId == null && c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));

                if (parent != null)
                {
                    // Find child category within parent
                    var child = categories.FirstOrDefault(c =>
                        c.ParentId == parent.Id && c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));

                    if (child != null) return child;
                }
            }

            // Fallback: try matching just the last segment as a category name
            var parts = categoryPath.Split(':');
            // Uses the final colon-separated segment, trimmed, and matches it against category
            // names at any depth.
            var lastSegment = parts[^1].Trim();

            var lastSegmentMatch = categories.FirstOrDefault(c =>
                c.Name.Equals(lastSegment, StringComparison.OrdinalIgnoreCase));

            if (lastSegmentMatch != null)
            {
                return lastSegmentMatch;
            }
        }

        // Fuzzy match as last resort
        return categories.FirstOrDefault(c =>
            c.GetFullPath().Contains(categoryPath, StringComparison.OrdinalIgnoreCase) ||
            categoryPath.Contains(c.Name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Double-checked caching: the first check avoids the lock while the cache is fresh. The second
    /// check, under the lock, ensures callers queued during a reload reuse its result instead of
    /// loading again. The time-to-live is five minutes.
    /// </summary>
    private async Task<IReadOnlyList<Domain.Categorization.Category>> GetCategoriesAsync(CancellationToken ct)
    {
        if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
        {
            return _categoriesCache;
        }

        // Waiting honors cancellation; the try starts only after the lock is acquired, so Release
        // never runs for a wait that was cancelled.
        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
            {
                return _categoriesCache;
            }

            // Materialized into a list so the cached snapshot stays fixed for its five-minute
            // lifetime.
            _categoriesCache = (await _categoryRepository.GetAllAsync(ct)).ToList();
            _cacheExpiry = DateTime.UtcNow.AddMinutes(5);
            return _categoriesCache;
        }
        finally
        {
            _cacheLock.Release();
        }
    }

    private async Task<IReadOnlyList<Account>> GetAccountsAsync(CancellationToken ct)
    {
        // Without a repository, nothing is cached and an empty list is returned on every call.
        if (_accountRepository == null) return Array.Empty<Account>();

        // Uses its own expiry, independent of the category load.
        if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
        {
            return _accountsCache;
        }

        // Shares the category lock, so an account reload waits for any category reload in
        // progress, and the reverse.
        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
            {
                return _accountsCache;
            }

            _accountsCache = (await _accountRepository.GetAllAsync(ct)).ToList();
            _accountsCacheExpiry = DateTime.UtcNow.AddMinutes(5);
            return _accountsCache;
        }
        finally
        {
            _cacheLock.Release();
        }
    }
}
