/*
 * Suggests a category or transfer account for bank-style transactions by asking the Gemini
 * service, one transaction at a time or in chunks. Both paths load categories and accounts through
 * five-minute caches guarded by one shared lock. They reduce categories to non-system leaf paths
 * and send those with active account names to the prompt builder. They then run the model reply
 * through the validator and drop suggestions below a 0.70 confidence floor. Surviving suggestions
 * are mapped back onto real categories by a tolerant name matcher; when nothing matches, the
 * suggestion is flagged as a new category. Every failure yields an empty suggestion instead of an
 * exception.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Application.AI.Providers;
using RenlaRa.Application.AI.Prompting.Models;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// Tier 4 fallback provider using Google Gemini API.
/// </summary>
public class GeminiProvider : AICategorizationProviderBase
{
    private readonly IGeminiService _geminiService;
    private readonly GeminiSettings _settings;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository? _accountRepository;
    private readonly IPromptBuilder _promptBuilder;
    private readonly ICategorizationValidator _validator;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly ICategoryAuditLogger? _auditLogger;

    /// <summary>
    /// Cached repository snapshots; null together with an expiry of DateTime.MinValue means the
    /// first call always loads from the repository.
    /// </summary>
    private IReadOnlyList<Category>? _categoriesCache;
    private IReadOnlyList<Account>? _accountsCache;

    /// <summary>
    /// Suggestions need at least this confidence to be used, so 0.70 passes and 0.69 is replaced by
    /// an empty suggestion in both the single and the batch path.
    /// </summary>
    private const decimal MinConfidenceFloor = 0.70m;
    private DateTime _cacheExpiry = DateTime.MinValue;
    private DateTime _accountsCacheExpiry = DateTime.MinValue;
    /// <summary>
    /// One lock serialises refreshes of both the category and the account cache, so a slow load of
    /// one delays a refresh of the other.
    /// </summary>
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    // Conservative concurrency
    private const int MaxBatchSize = 25;
    private const int InitialConcurrency = 8;
    /// <summary>
    /// Read each time a batch call builds its semaphore, so lowering it after a 429 only throttles
    /// later batch calls, not the one already running.
    /// </summary>
    private int _currentConcurrency = InitialConcurrency;

    public GeminiProvider(
        IGeminiService geminiService,
        IOptions<GeminiSettings> settings,
        ICategoryRepository categoryRepository,
        IPromptBuilder promptBuilder,
        ICategorizationValidator validator,
        ILogger<GeminiProvider> logger,
        IChatAISettingsProvider? settingsProvider = null,
        IAccountRepository? accountRepository = null,
        ICategoryAuditLogger? auditLogger = null
    ) : base(logger)
    {
        _geminiService = geminiService;
        _settings = settings.Value;
        _categoryRepository = categoryRepository;
        _promptBuilder = promptBuilder;
        _validator = validator;
        _settingsProvider = settingsProvider;
        _accountRepository = accountRepository;
        _auditLogger = auditLogger;
    }

    public override string Name => "Google Gemini";
    public override int Tier => 4;
    public override bool SupportsBatchProcessing => true;

    /// <summary>
    /// Once a settings provider is registered, its answer wins even when it is false; the options
    /// flag applies only when no provider was supplied.
    /// </summary>
    public override bool IsEnabled
        => _settingsProvider?.IsGeminiConfigured ?? _settings.Enabled;

    public override async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        // Checks local configuration first so a disabled or unconfigured provider never makes a
        // network round trip to test the connection.
        if (!IsEnabled || !_geminiService.IsConfigured)
            return false;

        return await _geminiService.TestConnectionAsync(ct);
    }

    public override async Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        var sw = Stopwatch.StartNew();
        // Declared outside the try so the catch blocks can still audit whatever prompts and reply
        // existed when the failure happened; a timeout inside GenerateAsync, for example, is
        // logged with the built prompts and a null response.
        string? response = null;
        string systemPrompt = "";
        string userPrompt = "";

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Identify parent categories and filter to leaf-only
            var parentIds = categories.Where(c => c.ParentId != null).Select(c => c.ParentId!.Value).ToHashSet();
            // A category counts as a leaf when no other category names it as ParentId, and system
            // categories are dropped; with parent Food and child Groceries, only the child's full
            // path is offered.
            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Apply category exclusions from suggestion context
            if (context.ExcludedCategoryPrefixes is { Count: > 0 })
            {
                // The prefix must be followed by a colon, so prefix "Income" removes
                // "Income:Salary" but keeps "IncomeTax:Refund" and a bare "Income" path.
                leafCategories = leafCategories.Where(path =>
                    !context.ExcludedCategoryPrefixes.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var accountNames = accounts.Where(a => a.IsActive).Select(a => a.Name).ToList();

            Logger.LogDebug("[Gemini] Filtered to {LeafCount} leaf categories from {TotalCount} total", 
                leafCategories.Count, categories.Count);

            var promptResult = _promptBuilder.BuildCategorizationPrompt(
                context,
                leafCategories,
                accountNames,
                PromptMode.Local3B);

            systemPrompt = promptResult.SystemMessage;
            userPrompt = promptResult.UserMessage;

            // Inject conflict summary (prompt injection disabled — model selects from list, not rules)
            if (!string.IsNullOrEmpty(context.ConflictSummary))
                userPrompt += "\n\n" + context.ConflictSummary;

            // Each session payee adds one line with the payee in quotes, an arrow and its
            // category; all of this goes into userPrompt, which is passed to the audit logger.
            if (context.SessionResolvedPayees is { Count: > 0 })
            {
                userPrompt += "\n\nSimilar payees already categorized in this session:";
                foreach (var (k, v) in context.SessionResolvedPayees)
                    userPrompt += $"\n  - \"{k}\" → {v}";
            }

            Logger.LogDebug("Sending categorization request to Gemini");

            response = await _geminiService.GenerateAsync(promptResult.SystemMessage, promptResult.UserMessage, ct);

            // The validator receives the same filtered leaf list and active account names that the
            // prompt offered, so its checks are made against exactly those choices.
            var validation = _validator.Validate(response, leafCategories, accountNames, Name, Tier);

            // A reply that fails validation, or that passes but carries no suggestion, is audited
            // as unsuccessful with zero confidence and yields an empty suggestion.
            if (!validation.IsValid || validation.Suggestion == null)
            {
                Logger.LogDebug("[Gemini] Validation failed: {Reason}", validation.ErrorReason);
                sw.Stop();
                _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                    false, null, 0, null, validation.ErrorReason, sw.Elapsed);
                return CreateEmptySuggestion();
            }

            var suggestion = validation.Suggestion;

            if (suggestion.Confidence < MinConfidenceFloor)
            {
                Logger.LogDebug("Confidence {Confidence:P0} below floor {Floor:P0} for '{Payee}', returning empty",
                    suggestion.Confidence, MinConfidenceFloor, context.PayeeName);
                sw.Stop();
                _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                    false, suggestion.SuggestedCategoryFullPath, suggestion.Confidence, suggestion.Reasoning,
                    $"Confidence {suggestion.Confidence:P0} below floor {MinConfidenceFloor:P0}", sw.Elapsed);
                return CreateEmptySuggestion();
            }

            // Only suggestions above the floor reach resolution, so the audit entry below records
            // the resolved path, which may differ from the model's text.
            var result = ResolveCategoryId(suggestion, categories);

            sw.Stop();
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                true, result.SuggestedCategoryFullPath, result.Confidence, result.Reasoning, null, sw.Elapsed);

            // A differing path means the matcher corrected the model's wording, for example case
            // or a shortened name; unmatched suggestions keep their path and are not logged here.
            // The 1.0 score is a fixed value because no similarity search is involved.
            if (suggestion.SuggestedCategoryFullPath != result.SuggestedCategoryFullPath)
            {
                _auditLogger?.LogCategoryResolution(
                    suggestion.SuggestedCategoryFullPath ?? "",
                    result.SuggestedCategoryFullPath,
                    result.SuggestedCategoryId,
                    1.0m, // Not using vector here
                    result.SuggestedCategoryId.HasValue);
            }

            Logger.LogInformation(
                "Gemini categorized '{Payee}' as '{Category}' with confidence {Confidence:P0}",
                context.PayeeName,
                result.SuggestedCategoryName ?? "Unknown",
                result.Confidence);

            return result;
        }
        catch (TimeoutException ex)
        {
            Logger.LogWarning(ex, "Gemini categorization timed out for '{Payee}'", context.PayeeName);
            sw.Stop();
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                false, null, 0, null, $"Timeout: {ex.Message}", sw.Elapsed);
            return CreateEmptySuggestion();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during Gemini categorization for '{Payee}'", context.PayeeName);
            sw.Stop();
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                false, null, 0, null, $"Error: {ex.Message}", sw.Elapsed);
            return CreateEmptySuggestion();
        }
    }

    public override async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // Returning early avoids reading contexts[0] for the exclusion list below.
        if (contexts.Count == 0)
            return [];

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Identify parent categories and filter to leaf-only
            var parentIds = categories.Where(c => c.ParentId != null).Select(c => c.ParentId!.Value).ToHashSet();
            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Apply category exclusions from suggestion context
            var excludedPrefixes = contexts[0].ExcludedCategoryPrefixes;
            if (excludedPrefixes is { Count: > 0 })
            {
                leafCategories = leafCategories.Where(path =>
                    !excludedPrefixes.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var accountNames = accounts.Where(a => a.IsActive).Select(a => a.Name).ToList();

            Logger.LogDebug("[Gemini] Batch: Filtered to {LeafCount} leaf categories from {TotalCount} total",
                leafCategories.Count, categories.Count);

            // Results are written by original index, so output order matches input order whichever
            // batch finishes first; each index belongs to exactly one chunk.
            var results = new CategorizationSuggestionDto[contexts.Count];

            var contextsWithIndex = contexts.Select((ctx, idx) => (ctx, idx)).ToList();

            // Chunks of 25 keep each prompt bounded; 60 contexts become three chunks of 25, 25 and
            // 10.
            var batches = contextsWithIndex.Chunk(MaxBatchSize).ToList();
            var totalBatches = batches.Count;
            var processedBatches = 0;
            var itemsProcessed = 0;
            // A fresh semaphore per call caps how many chunks are in flight; the loop waits on it
            // before starting each task, and every task releases it in its finally block.
            var semaphore = new SemaphoreSlim(_currentConcurrency);
            var batchTasks = new List<Task>();

            foreach (var batch in batches)
            {
                ct.ThrowIfCancellationRequested();

                await semaphore.WaitAsync(ct);

                var batchCopy = batch;
                
                batchTasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        var batchContexts = batchCopy.Select(b => b.ctx).ToList();
                        var batchIndices = batchCopy.Select(b => b.idx).ToList();
                        
                        await ProcessBatchAsync(
                            batchContexts, batchIndices, categories, 
                            leafCategories, accountNames,
                            results, ct);

                        // The progress tuple carries completed chunks, total chunks and the
                        // running count of processed items in its third element.
                        Interlocked.Add(ref itemsProcessed, batchContexts.Count);
                        var completed = Interlocked.Increment(ref processedBatches);
                        progress?.Report((completed, totalBatches, itemsProcessed));
                    }
                    catch (HttpRequestException ex) when (ex.Message.Contains("429"))
                    {
                        _currentConcurrency = 1;
                        Logger.LogWarning("Gemini rate limited - reducing concurrency to 1");

                        foreach (var (_, idx) in batchCopy)
                            results[idx] = CreateEmptySuggestion();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "Gemini batch failed");
                        foreach (var (_, idx) in batchCopy)
                            results[idx] = CreateEmptySuggestion();
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }, ct));
            }

            // Cancellation or a failure while loading data lands in the outer catch, which turns
            // every input into an empty suggestion instead of throwing.
            await Task.WhenAll(batchTasks);
            return results;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during Gemini batch categorization");
            return [.. contexts.Select(_ => CreateEmptySuggestion())];
        }
    }

    private async Task ProcessBatchAsync(
        IReadOnlyList<CategorizationContextDto> batchContexts,
        IReadOnlyList<int> batchIndices,
        IReadOnlyList<Category> categories,
        IReadOnlyList<string> categoryNames,
        IReadOnlyList<string> accountNames,
        CategorizationSuggestionDto[] results,
        CancellationToken ct)
    {
        Logger.LogDebug("Processing Gemini batch of {Count} transactions", batchContexts.Count);

        var promptResult = _promptBuilder.BuildBatchPrompt(
            batchContexts,
            categoryNames,
            accountNames,
            PromptMode.Local3B);

        // All transactions in the chunk share one model request, so one failed call empties the
        // whole chunk through the caller's catch.
        var response = await _geminiService.GenerateAsync(promptResult.SystemMessage, promptResult.UserMessage, ct);

        var validationResults = _validator.ValidateBatch(
            response,
            batchContexts.Count,
            categoryNames,
            accountNames,
            Name,
            Tier);

        // Validation results are matched to transactions by position; extra results past the chunk
        // size are ignored, and a missing suggestion becomes empty before the confidence check.
        for (var i = 0; i < validationResults.Length && i < batchIndices.Count; i++)
        {
            var suggestion = validationResults[i].Suggestion ?? CreateEmptySuggestion();

            if (suggestion.Confidence < MinConfidenceFloor)
            {
                suggestion = CreateEmptySuggestion();
            }
            else
            {
                suggestion = ResolveCategoryId(suggestion, categories);
            }

            results[batchIndices[i]] = suggestion;
        }

        // Fill remaining with empty if response was short
        for (var i = validationResults.Length; i < batchIndices.Count; i++)
        {
            results[batchIndices[i]] = CreateEmptySuggestion();
        }

        Logger.LogInformation("Gemini batch processed {Count} transactions", batchContexts.Count);
    }

    private CategorizationSuggestionDto ResolveCategoryId(
        CategorizationSuggestionDto suggestion,
        IReadOnlyList<Category> categories)
    {
        // Skip category resolution for transfer suggestions
        if (suggestion.IsTransferSuggestion)
        {
            return suggestion;
        }

        // Skip category resolution for new category suggestions - the category doesn't exist yet
        if (suggestion.IsNewCategorySuggestion)
        {
            return suggestion;
        }

        if (string.IsNullOrEmpty(suggestion.SuggestedCategoryFullPath))
        {
            return suggestion;
        }

        // Try to find matching category
        var match = FindBestCategoryMatch(suggestion.SuggestedCategoryFullPath, categories);

        if (match != null)
        {
            // On a match the id, name and full path are taken from the stored category, replacing
            // the model's spelling with the canonical one.
            return suggestion with
            {
                SuggestedCategoryId = match.Id.Value,
                SuggestedCategoryName = match.Name,
                SuggestedCategoryFullPath = match.GetFullPath()
            };
        }

        // Category doesn't exist - flag as new category suggestion
        return suggestion with
        {
            IsNewCategorySuggestion = true
        };
    }

    /// <summary>
    /// Tries the strictest rule first and returns at the first hit; within each rule, list order
    /// decides between ties. A null result means every rule failed or the inputs were empty.
    /// </summary>
    private Category? FindBestCategoryMatch(string categoryPath, IReadOnlyList<Category> categories)
    {
        if (string.IsNullOrWhiteSpace(categoryPath) || categories.Count == 0)
            return null;

        // Try exact full path match first
        var exactMatch = categories.FirstOrDefault(c =>
            c.GetFullPath().Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // Try exact name match
        var nameMatch = categories.FirstOrDefault(c =>
            c.Name.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (nameMatch != null)
            return nameMatch;

        // Handle "Parent: Child" format by matching both parts
        if (categoryPath.Contains(':'))
        {
            // Splitting at the first colon only, "Food : Groceries" gives parent "Food" and child
            // "Groceries" after trimming; the parent must be a root category, and the child must
            // be its direct child.
            var parts = categoryPath.Split(':', 2);
            if (parts.Length == 2)
            {
                var parentName = parts[0].Trim();
                var childName = parts[1].Trim();

                // Strategy 1: Find parent and child by hierarchy
                var parent = categories.FirstOrDefault(c =>
                    c.ParentId == null && c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));

                if (parent != null)
                {
                    var child = categories.FirstOrDefault(c =>
                        c.ParentId == parent.Id && c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));
                    if (child != null)
                        return child;
                }
            }

            // Also try just the last segment (allows LLM to simplify names)
            var lastSegment = categoryPath.Split(':').Last().Trim();
            var lastSegmentMatch = categories.FirstOrDefault(c =>
                c.Name.Equals(lastSegment, StringComparison.OrdinalIgnoreCase));
            if (lastSegmentMatch != null)
                return lastSegmentMatch;
        }

        // Try contains match on full path
        return categories.FirstOrDefault(c =>
            c.GetFullPath().Contains(categoryPath, StringComparison.OrdinalIgnoreCase) ||
            categoryPath.Contains(c.Name, StringComparison.OrdinalIgnoreCase));
    }

    private async Task<IReadOnlyList<Category>> GetCategoriesAsync(CancellationToken ct)
    {
        // Checks once without the lock for the common cached case, then again after taking it, so
        // callers that queued behind a refresh reuse its result instead of querying again.
        if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
            return _categoriesCache;

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
                return _categoriesCache;

            // If the repository throws, the cache and expiry stay as they were, and the finally
            // block still releases the lock.
            _categoriesCache = (await _categoryRepository.GetAllAsync(ct)).ToList();
            // Each cache has its own expiry time, and this refresh moves only the category expiry.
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
        // Without an account repository the account list is empty, so prompts and validation get
        // no account names.
        if (_accountRepository == null) return [];
        if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
            return _accountsCache;

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
                return _accountsCache;

            _accountsCache = (await _accountRepository.GetAllAsync(ct)).ToList();
            // Accounts get their own five-minute window, independent of the category cache.
            _accountsCacheExpiry = DateTime.UtcNow.AddMinutes(5);
            return _accountsCache;
        }
        finally
        {
            _cacheLock.Release();
        }
    }
}
