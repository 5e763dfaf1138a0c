using System.Diagnostics;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Prompting.Models;
using RenlaRa.Application.AI.Providers;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using Microsoft.Extensions.Options;

namespace RenlaRa.Infrastructure.AI.Claude;

/// <summary>
/// Tier 4 AI provider using Anthropic's Claude API.
/// This is a last-resort fallback that consumes paid API credits.
/// All calls are logged for cost monitoring.
/// </summary>
public class ClaudeProvider : AICategorizationProviderBase
{
    private readonly IClaudeService _claudeService;
    private readonly ClaudeSettings _settings;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository? _accountRepository;
    private readonly IPromptBuilder _promptBuilder;
    private readonly ICategorizationValidator _validator;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly ICategoryAuditLogger? _auditLogger;

    private IReadOnlyList<Category>? _categoriesCache;
    private IReadOnlyList<Account>? _accountsCache;
    private DateTime _cacheExpiry = DateTime.MinValue;
    private DateTime _accountsCacheExpiry = DateTime.MinValue;
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    /// <summary>
    /// Maximum number of transactions to categorize in a single batch call.
    /// Conservative limit to balance cost and rate limits.
    /// </summary>
    private const int MaxBatchSize = 25;

    /// <summary>
    /// Minimum confidence below which we discard the suggestion entirely
    /// and let downstream name-based detection handle it.
    /// Below this floor returning no suggestion is strictly better than returning a wrong one.
    /// </summary>
    private static readonly decimal MinConfidenceFloor = 0.70m;

    public ClaudeProvider(
        IClaudeService claudeService,
        IOptions<ClaudeSettings> settings,
        ICategoryRepository categoryRepository,
        IPromptBuilder promptBuilder,
        ICategorizationValidator validator,
        ILogger<ClaudeProvider> logger,
        IChatAISettingsProvider? settingsProvider = null,
        IAccountRepository? accountRepository = null,
        ICategoryAuditLogger? auditLogger = null)
        : base(logger)
    {
        _claudeService = claudeService;
        _settings = settings.Value;
        _categoryRepository = categoryRepository;
        _promptBuilder = promptBuilder;
        _validator = validator;
        _settingsProvider = settingsProvider;
        _accountRepository = accountRepository;
        _auditLogger = auditLogger;
    }

    public override string Name => "Anthropic Claude";
    public override int Tier => 4;
    public override bool SupportsBatchProcessing => true;

    public override bool IsEnabled
    {
        get
        {
            // When a settings provider is present, its configuration overrides the Enabled flag
            // from options.
            if (_settingsProvider != null)
                return _settingsProvider.IsClaudeConfigured;
            return _settings.Enabled;
        }
    }

    public override async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        // The connection test runs only when both checks pass, so a disabled provider never makes
        // a network call.
        if (!IsEnabled || !_claudeService.IsConfigured)
            return false;

        return await _claudeService.TestConnectionAsync(ct);
    }

    public override async Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        // These are declared outside the try so both catch blocks can log whatever prompt and
        // response existed when the failure happened.
        var stopwatch = Stopwatch.StartNew();
        string? response = null;
        var systemPrompt = "";
        var userPrompt = "";

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Identify leaf categories (excluding parent-only nodes)
            var parentIds = categories
                .Where(c => c.ParentId is not null)
                .Select(c => c.ParentId!.Value)
                .ToHashSet();

            // A leaf is a non-system category that is nobody's parent. For example, with "Food"
            // and "Food:Groceries", only "Food:Groceries" is offered to the model.
            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Apply role-based category filtering — remove children of excluded parents
            var excludedPrefixes = context.ExcludedCategoryPrefixes;
            if (excludedPrefixes is { Count: > 0 })
            {
                // The prefix is matched with ":" appended, so only children are removed. Prefix
                // "Income" drops "Income:Salary" but keeps a leaf named "Income" and
                // "Incomes:Refunds".
                leafCategories = leafCategories
                    .Where(path => !context.ExcludedCategoryPrefixes!.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var accountNames = accounts
                .Where(a => a.IsActive)
                .Select(a => a.Name)
                .ToList();

            // Use centralized prompt builder — returns SystemMessage + UserMessage
            var prompt = _promptBuilder.BuildCategorizationPrompt(context, leafCategories, accountNames, PromptMode.CloudSmart);
            systemPrompt = prompt.SystemMessage;
            userPrompt = prompt.UserMessage;

            // Add conflict summary if present
            if (!string.IsNullOrEmpty(context.ConflictSummary))
            {
                // Extra context is appended after the shared builder runs, so it reaches only the
                // single-row cloud prompt.
                userPrompt += $"\n\n{context.ConflictSummary}";
            }

            // Add session context for consistency
            if (context.SessionResolvedPayees is { Count: > 0 })
            {
                userPrompt += "\n\nSimilar payees already categorized in this session:";
                foreach (var (payee, category) in context.SessionResolvedPayees)
                {
                    // Each resolved payee is added as its own line, so the prompt grows with the
                    // session's payee list.
                    userPrompt += $"\n  - \"{payee}\" → {category}";
                }
            }

            // Call Claude
            response = await _claudeService.GenerateAsync(systemPrompt, userPrompt, ct);

            // Validate the raw response through the shared validator.
            // Uniform validation: the model must return category_full_path, which must
            // match one of the user's actual categories. No string-parsing fallback here —
            // if we can't get a clean path we drop the row and let the downstream
            // name detector handle it.
            var validation = _validator.Validate(
                response,
                leafCategories,
                accountNames,
                Name,
                Tier);

            // A rejected response is still logged with the raw text, so its cost and content can
            // be traced.
            if (!validation.IsValid || validation.Suggestion is null)
            {
                stopwatch.Stop();
                _auditLogger?.LogLLMRequest(
                    Name, context.PayeeName, systemPrompt, userPrompt,
                    response, success: false, errorMessage: validation.ErrorReason, duration: stopwatch.Elapsed);
                return CreateEmptySuggestion();
            }

            var suggestion = validation.Suggestion;

            // Confidence floor — a model that can't commit above 70% on a single row
            // is almost always unsure. Better to drop these and let downstream name-based
            // detection take a second pass.
            if (suggestion.Confidence < MinConfidenceFloor)
            {
                stopwatch.Stop();
                _auditLogger?.LogLLMRequest(
                    Name, context.PayeeName, systemPrompt, userPrompt,
                    response, success: false,
                    suggestedCategory: suggestion.SuggestedCategoryFullPath,
                    suggestedConfidence: suggestion.Confidence,
                    suggestedReasoning: suggestion.Reasoning,
                    errorMessage: $"Confidence {suggestion.Confidence:P0} below floor {MinConfidenceFloor:P0}",
                    duration: stopwatch.Elapsed);
                return CreateEmptySuggestion();
            }

            // Resolution may rewrite the path, for example from a bare leaf name to its full path,
            // or mark the row as a new category.
            var categorySuggestion = ResolveCategoryId(suggestion, categories);

            stopwatch.Stop();
            _auditLogger?.LogLLMRequest(
                Name, context.PayeeName, systemPrompt, userPrompt,
                response, success: true,
                suggestedCategory: categorySuggestion.SuggestedCategoryFullPath,
                suggestedConfidence: categorySuggestion.Confidence,
                suggestedReasoning: categorySuggestion.Reasoning,
                duration: stopwatch.Elapsed);

            // A resolution record is logged only when resolving changed the path the model
            // returned.
            if (suggestion.SuggestedCategoryFullPath != categorySuggestion.SuggestedCategoryFullPath)
            {
                _auditLogger?.LogCategoryResolution(
                    suggestion.SuggestedCategoryFullPath ?? "",
                    categorySuggestion.SuggestedCategoryFullPath,
                    categorySuggestion.SuggestedCategoryId,
                    0.1m,
                    categorySuggestion.SuggestedCategoryId.HasValue);
            }

            Logger.LogInformation(
                "Claude categorized '{Payee}' as '{Category}' with confidence {Confidence:P0}",
                context.PayeeName,
                categorySuggestion.SuggestedCategoryName ?? "Unknown",
                categorySuggestion.Confidence);

            return categorySuggestion;
        }
        catch (TimeoutException ex)
        {
            Logger.LogWarning(ex, "Claude categorization timed out for '{Payee}'", context.PayeeName);
            stopwatch.Stop();
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                success: false, errorMessage: $"Timeout: {ex.Message}", duration: stopwatch.Elapsed);
            return CreateEmptySuggestion();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during Claude categorization for '{Payee}'", context.PayeeName);
            stopwatch.Stop();
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, systemPrompt, userPrompt, response,
                success: false, errorMessage: $"Error: {ex.Message}", duration: stopwatch.Elapsed);
            return CreateEmptySuggestion();
        }
    }

    public override async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int, int, int)>? progress = null)
    {
        // An empty input returns at once, with no category load and no API call.
        if (contexts.Count == 0)
            return Array.Empty<CategorizationSuggestionDto>();

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Identify leaf categories (excluding parent-only nodes)
            var parentIds = categories
                .Where(c => c.ParentId is not null)
                .Select(c => c.ParentId!.Value)
                .ToHashSet();

            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
                .Select(c => c.GetFullPath())
                .ToList();

            // Apply role-based category filtering — applies to every row in the batch
            var excludedPrefixes = contexts[0].ExcludedCategoryPrefixes;
            if (excludedPrefixes is { Count: > 0 })
            {
                leafCategories = leafCategories
                    .Where(path => !excludedPrefixes.Any(prefix =>
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var accountNames = accounts
                .Where(a => a.IsActive)
                .Select(a => a.Name)
                .ToList();

            // Process in batches of MaxBatchSize
            var results = new CategorizationSuggestionDto[contexts.Count];
            var batches = contexts
                .Select((context, index) => (context, index))
                .Chunk(MaxBatchSize)
                .ToList();
            var totalBatches = batches.Count;
            var processedBatches = 0;
            var itemsProcessed = 0;

            foreach (var batch in batches)
            {
                // Cancellation is checked only between chunks. A chunk already sent runs to
                // completion or fails inside its own call.
                ct.ThrowIfCancellationRequested();

                try
                {
                    var batchContexts = batch.Select(b => b.context).ToList();
                    var batchIndices = batch.Select(b => b.index).ToList();

                    await ProcessBatchAsync(
                        batchContexts,
                        batchIndices,
                        categories,
                        leafCategories,
                        accountNames,
                        results,
                        ct);

                    itemsProcessed += batchContexts.Count;
                    processedBatches++;
                    // Progress is reported only after a chunk succeeds. Failed chunks do not
                    // advance the batch or item counts.
                    progress?.Report((processedBatches, totalBatches, itemsProcessed));
                }
                catch (HttpRequestException ex) when (ex.Message.Contains("429"))
                {
                    // Rate limited - return empty for this batch and continue
                    Logger.LogWarning("Claude rate limited during batch processing");
                    // Every row of a failed chunk is filled, so the returned array has no null
                    // slots.
                    foreach (var (_, index) in batch)
                    {
                        results[index] = CreateEmptySuggestion();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Claude batch failed");
                    foreach (var (_, index) in batch)
                    {
                        results[index] = CreateEmptySuggestion();
                    }
                }
            }

            return results;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during Claude batch categorization");
            // Any failure before chunking, such as a failed category load, yields one empty
            // suggestion per input row.
            return contexts.Select(_ => CreateEmptySuggestion()).ToList();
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
        // Use centralized prompt builder
        var batchPrompt = _promptBuilder.BuildBatchPrompt(batchContexts, categoryNames, accountNames, PromptMode.CloudSmart);

        var response = await _claudeService.GenerateAsync(batchPrompt.SystemMessage, batchPrompt.UserMessage, ct);

        // Validate the batch response
        var validationResults = _validator.ValidateBatch(
            response,
            batchContexts.Count,
            categoryNames,
            accountNames,
            Name,
            Tier);

        // The model may return more or fewer entries than were sent. Extra entries are ignored,
        // and missing ones are filled below.
        var limit = Math.Min(validationResults.Length, batchIndices.Count);
        for (var i = 0; i < limit; i++)
        {
            var validation = validationResults[i];
            // A row the validator could not read becomes an empty suggestion and then goes through
            // the same floor check.
            var suggestion = validation.Suggestion ?? CreateEmptySuggestion();

            // Apply confidence floor — anything below this is likely a guess
            // and locking it into the review UI pre-selects a wrong category.
            if (suggestion.Confidence < MinConfidenceFloor)
            {
                suggestion = CreateEmptySuggestion();
            }
            else
            {
                // Only rows that pass the floor are resolved to an id, so dropped rows never turn
                // into new-category suggestions.
                suggestion = ResolveCategoryId(suggestion, categories);
            }
            results[batchIndices[i]] = suggestion;
        }

        // Fill remaining with empty if response was shorter
        for (var i = validationResults.Length; i < batchIndices.Count; i++)
        {
            results[batchIndices[i]] = CreateEmptySuggestion();
        }
    }

    /// <summary>
    /// Resolves the full category path to a category ID by searching user's categories.
    /// Handles exact paths, partial paths, and "New" suggestions.
    /// </summary>
    private CategorizationSuggestionDto ResolveCategoryId(
        CategorizationSuggestionDto suggestion,
        IReadOnlyList<Category> categories)
    {
        // Skip if special suggestion type
        if (suggestion.IsTransferSuggestion || suggestion.IsNewCategorySuggestion)
            return suggestion;

        // Skip if there is no category path to resolve
        if (string.IsNullOrEmpty(suggestion.SuggestedCategoryFullPath))
            return suggestion;

        // Try to find an existing category matching the full path
        var matchedCategory = FindBestCategoryMatch(suggestion.SuggestedCategoryFullPath, categories);
        if (matchedCategory != null)
        {
            return suggestion with
            {
                SuggestedCategoryId = matchedCategory.Id.Value,
                SuggestedCategoryName = matchedCategory.Name,
                SuggestedCategoryFullPath = matchedCategory.GetFullPath()
            };
        }

        // No match found - suggest creating a new category
        return suggestion with { IsNewCategorySuggestion = true };
    }

    /// <summary>
    /// Finds the best matching category for the given full path.
    /// Tries exact match first, then matches by name suffix, then partial match.
    /// </summary>
    private Category? FindBestCategoryMatch(string categoryPath, IReadOnlyList<Category> categories)
    {
        if (string.IsNullOrWhiteSpace(categoryPath) || categories.Count == 0)
            return null;

        // Strategy 1: Exact full path match
        var exactMatch = categories.FirstOrDefault(c =>
            c.GetFullPath().Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // Strategy 2: Just the leaf category name (last segment)
        var leafMatch = categories.FirstOrDefault(c =>
            c.Name.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (leafMatch != null)
            return leafMatch;

        // Strategy 3: If path contains ":", try to find by top-level parent:child
        if (categoryPath.Contains(':'))
        {
            // Only the first ":" splits, so "A:B:C" gives parent "A" and child "B:C". Trimming
            // lets "Food : Groceries" match "Food" and "Groceries".
            var parts = categoryPath.Split(':', 2);
            if (parts.Length == 2)
            {
                var parentName = parts[0].Trim();
                var childName = parts[1].Trim();

                // Only a top-level category can be the parent here, so a path starting at a
                // mid-level name falls through to strategy 4.
                var parent = categories.FirstOrDefault(c =>
                    c.ParentId == null &&
                    c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));

                if (parent != null)
                {
                    var childWithParent = categories.FirstOrDefault(c =>
                        c.ParentId == parent.Id &&
                        c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));

                    if (childWithParent != null)
                        return childWithParent;
                }
            }

            // Strategy 4: Try matching the last segment of the path
            var lastSegment = categoryPath.Split(':').Last().Trim();
            var lastSegmentMatch = categories.FirstOrDefault(c =>
                c.Name.Equals(lastSegment, StringComparison.OrdinalIgnoreCase));

            if (lastSegmentMatch != null)
                return lastSegmentMatch;
        }

        // Strategy 5: Partial/fuzzy match - path contains or is contained by category
        var partialMatch = categories.FirstOrDefault(c =>
            c.GetFullPath().Contains(categoryPath, StringComparison.OrdinalIgnoreCase) ||
            categoryPath.Contains(c.Name, StringComparison.OrdinalIgnoreCase));

        return partialMatch;
    }

    private async Task<IReadOnlyList<Category>> GetCategoriesAsync(CancellationToken ct)
    {
        // This is a double-checked cache. The fast path skips the lock, and the check is repeated
        // under the lock so concurrent callers load only once.
        if (_categoriesCache is not null && DateTime.UtcNow < _cacheExpiry)
            return _categoriesCache;

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_categoriesCache is not null && DateTime.UtcNow < _cacheExpiry)
                return _categoriesCache;

            _categoriesCache = (await _categoryRepository.GetAllAsync(ct)).ToList();
            // Categories are reused for five minutes, so changes made by the user show up in
            // prompts only after that.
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
        // Without an account repository, prompts carry no account names.
        if (_accountRepository is null)
            return Array.Empty<Account>();

        if (_accountsCache is not null && DateTime.UtcNow < _accountsCacheExpiry)
            return _accountsCache;

        await _cacheLock.WaitAsync(ct);
        try
        {
            // Accounts share the lock with categories but keep their own expiry.
            if (_accountsCache is not null && DateTime.UtcNow < _accountsCacheExpiry)
                return _accountsCache;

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
