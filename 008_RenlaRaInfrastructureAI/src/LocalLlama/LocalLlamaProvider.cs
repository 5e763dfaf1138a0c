/*
 * Suggests a ledger category for bank transactions by running a locally hosted language model,
 * with rule-based shortcuts placed ahead of it. Each payee first goes through DecodePayeePrefix
 * for known processors and brands, then through IsCategorizablePayee, which drops code-like
 * strings. Whatever remains becomes a prompt over the allowed leaf category paths and active
 * account names. The model's response is validated, held to a 0.70 confidence floor and mapped
 * back to a stored category by ResolveCategoryId. CategorizeBatchAsync runs the same steps for
 * many transactions in groups of three and falls back to CategorizeAsync per item when a group
 * fails. Categories and accounts are cached in instance fields for five minutes behind one shared
 * semaphore.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Prompting.Models;
using RenlaRa.Application.AI.Providers;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Model, validation and confidence failures inside the categorization paths yield
/// CreateEmptySuggestion instead of an exception, so callers get a result object for every
/// transaction they pass in.
/// </summary>
public class LocalLlamaProvider : AICategorizationProviderBase
{
    private readonly ILocalLlamaService _llamaService;
    private readonly LocalLlamaSettings _settings;
    /// <summary>
    /// When present and returning a value, this overrides _settings.Enabled in IsEnabled.
    /// </summary>
    private readonly IChatAISettingsProvider? _dbSettingsProvider;
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Optional collaborators, where a null one switches off its step: no account names in prompts,
    /// no stored payee descriptions, no web enrichment, no audit records.
    /// </summary>
    private readonly IAccountRepository? _accountRepository;
    private readonly IAILearningRepository? _learningRepository;
    private readonly IPayeeEnrichmentService? _payeeEnrichmentService;
    private readonly IPromptBuilder _promptBuilder;
    private readonly ICategorizationValidator _validator;
    private readonly ICategoryAuditLogger? _auditLogger;
    
    /// <summary>
    /// Category and account snapshots with separate expiry times; both expiries start at
    /// DateTime.MinValue, so the first read loads from the repositories.
    /// </summary>
    private IReadOnlyList<Category>? _categoriesCache;
    private IReadOnlyList<Account>? _accountsCache;
    private DateTime _cacheExpiry = DateTime.MinValue;
    private DateTime _accountsCacheExpiry = DateTime.MinValue;
    /// <summary>
    /// One lock guards the reloads of both caches, so a category refresh and an account refresh
    /// wait on each other.
    /// </summary>
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    public LocalLlamaProvider(
        ILocalLlamaService llamaService,
        IOptions<LocalLlamaSettings> settings,
        ICategoryRepository categoryRepository,
        IPromptBuilder promptBuilder,
        ICategorizationValidator validator,
        ILogger<LocalLlamaProvider> logger,
        IAccountRepository? accountRepository = null,
        IAILearningRepository? learningRepository = null,
        IChatAISettingsProvider? dbSettingsProvider = null,
        IPayeeEnrichmentService? payeeEnrichmentService = null,
        ICategoryAuditLogger? auditLogger = null) : base(logger)
    {
        _llamaService = llamaService;
        // settings.Value is read once here, so this instance keeps the option values it was built
        // with.
        _settings = settings.Value;
        _dbSettingsProvider = dbSettingsProvider;
        _categoryRepository = categoryRepository;
        _promptBuilder = promptBuilder;
        _validator = validator;
        _accountRepository = accountRepository;
        _learningRepository = learningRepository;
        _payeeEnrichmentService = payeeEnrichmentService;
        _auditLogger = auditLogger;
    }

    public override string Name => "Local LLama";
    /// <summary>
    /// Tier is stamped on every suggestion this provider builds, including the prefix-decoded ones.
    /// </summary>
    public override int Tier => 3;

    /// <summary>
    /// Uses the database setting when the provider exists and returns non-null; otherwise uses the
    /// configured Enabled flag. E.g. a provider that is present but returns null falls back to
    /// settings.
    /// </summary>
    public override bool IsEnabled
    {
        get
        {
            var hasDbProvider = _dbSettingsProvider is not null;
            var dbValue = _dbSettingsProvider?.IsLocalLlamaAvailable;
            var fallbackValue = _settings.Enabled;
            var result = dbValue ?? fallbackValue;
            
            Logger.LogDebug("[LocalLlamaProvider] IsEnabled check: HasDbProvider={HasDbProvider}, DbValue={DbValue}, FallbackValue={FallbackValue}, Result={Result}",
                hasDbProvider, dbValue, fallbackValue, result);
            
            return result;
        }
    }
    public override bool SupportsBatchProcessing => true;

    /// <summary>
    /// Checks run in order: enabled, model file present, then ready. A model that is not ready is
    /// initialized for categorization here, so this check can take as long as a model load, and its
    /// answer is whatever InitializeForTaskAsync reports.
    /// </summary>
    public override async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        if (!IsEnabled) return false;
        if (!_llamaService.ModelExists)
        {
            Logger.LogDebug("Local LLama model file not found");
            return false;
        }
        
        if (!_llamaService.IsReady)
        {
            return await _llamaService.InitializeForTaskAsync(AITaskType.Categorization, ct);
        }
        
        var _ = _llamaService.LoadedModel;
        
        return true;
    }
    
    /// <summary>
    /// Clears both snapshots so the next GetCategoriesAsync or GetAccountsAsync reloads. The
    /// accounts expiry is not reset, but a null _accountsCache alone forces the reload.
    /// </summary>
    public void InvalidateCache()
    {
        _cacheExpiry = DateTime.MinValue;
        _categoriesCache = null;
        _accountsCache = null;
        Logger.LogDebug("[LocalLlama] Category cache invalidated");
    }

    /// <summary>
    /// Flow is: prefix shortcut, payee screening, leaf category list for the amount's sign,
    /// optional payee description, prompt, model call, validation, confidence floor, then category
    /// resolution. Each exit after the model call writes an audit record when an audit logger is
    /// present.
    /// </summary>
    public override async Task<CategorizationSuggestionDto> CategorizeAsync(CategorizationContextDto context, CancellationToken ct = default)
    {
        Logger.LogInformation("[LocalLlama] === CategorizeAsync START: '{Payee}' (Amount: {Amount}) ===", context.PayeeName, context.Amount);
        
        Logger.LogDebug("[LocalLlama] PayeeEnrichmentService available: {Available}", _payeeEnrichmentService?.IsAvailable ?? false);
        
        // Handle payment processor prefixes first (Toast, Square, Amazon, etc.)
        // These should map directly to categories, not go through LLM
        var prefixResult = DecodePayeePrefix(context.OriginalPayeeName) ?? DecodePayeePrefix(context.PayeeName);
        // OriginalPayeeName is tried first, so the raw bank text wins over a cleaned name when
        // both decode; PayeeName is used only when the original gives null.
        if (prefixResult != null)
        {
            Logger.LogInformation("[LocalLlama] Prefix decoded: '{Payee}' → {Category} ({Merchant})", 
                context.PayeeName, prefixResult.Value.Category, prefixResult.Value.MerchantName);
            
            // This lookup sits outside the try block, so a repository exception here reaches the
            // caller.
            var categories = await GetCategoriesAsync(ct);
            var matchedCategory = FindCategoryByPath(prefixResult.Value.Category, categories);
            
            // If the decoded path names no stored category, control falls through to the screening
            // and model path below instead of returning.
            if (matchedCategory != null)
            {
                return new CategorizationSuggestionDto
                {
                    SuggestedCategoryId = matchedCategory.Id.Value,
                    SuggestedCategoryName = matchedCategory.Name,
                    SuggestedCategoryFullPath = matchedCategory.GetFullPath(),
                    Confidence = 0.92m, // High confidence for known payment processors
                    Reasoning = $"Known payment processor: {prefixResult.Value.PaymentProcessor}",
                    ProviderName = Name,
                    ProviderTier = Tier
                };
            }
        }
        
        // Screened-out payees return an empty suggestion without a model call;
        // IsCategorizablePayee holds the scoring.
        if (!IsCategorizablePayee(context.PayeeName))
        {
            Logger.LogDebug("[LocalLlama] Skipping non-brand payee: '{Payee}'", context.PayeeName);
            return CreateEmptySuggestion();
        }

        try
        {
            var categories = await GetCategoriesAsync(ct);
            var accounts = await GetAccountsAsync(ct);

            // Any category that is another category's parent is left out of the prompt list, so
            // the model only sees leaves.
            var parentIds = categories
                .Where(c => c.ParentId != null)
                .Select(c => c.ParentId!.Value)
                .ToHashSet();

            // A zero amount counts as income here, the same as in the batch split.
            var isExpense = context.Amount < 0;
            var allowedTypes = isExpense
                ? new[] { CategoryType.Expense, CategoryType.CostOfGoodsSold, CategoryType.OtherExpense }
                : new[] { CategoryType.Income, CategoryType.OtherIncome };
            
            // E.g. with 'Food & Dining' and its Expense child 'Food & Dining:Restaurants', an
            // amount of -12.50 lists only 'Food & Dining:Restaurants'. System categories are
            // dropped whatever their place in the tree.
            var leafCategories = categories
                .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value) && allowedTypes.Contains(c.Type))
                .Select(c => c.GetFullPath())
                .ToList();
            
            var excludedPrefixes = context.ExcludedCategoryPrefixes;
            // A prefix 'Business' removes 'Business:Travel' but keeps a leaf named exactly
            // 'Business' and keeps 'Businesses:Travel', because the match needs the colon after
            // the prefix; case is ignored.
            if (excludedPrefixes?.Count > 0)
            {
                leafCategories = leafCategories
                    .Where(path => !excludedPrefixes.Any(prefix => 
                        path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }
            
            // Only active accounts are offered to the model.
            var accountNames = accounts
                .Where(a => a.IsActive)
                .Select(a => a.Name)
                .ToList();

            Logger.LogDebug("[LocalLlama] Filtered to {LeafCount} leaf categories ({TransactionType}) from {TotalCount} total", 
                leafCategories.Count, isExpense ? "Expense" : "Income", categories.Count);

            // Use web enrichment if available, otherwise fall back to internal LLM
            string? payeeDescription = null;
            
            // Web enrichment takes precedence. A result with no identified business leaves the
            // description null so the model-based description can still run. A business B with
            // type T becomes 'B (T)', and B alone when the type is null.
            if (_payeeEnrichmentService?.IsAvailable == true)
            {
                var enrichment = await _payeeEnrichmentService.EnrichPayeeAsync(context.PayeeName, ct);
                if (enrichment?.IdentifiedBusiness is not null)
                {
                    payeeDescription = enrichment.BusinessType is not null 
                        ? $"{enrichment.IdentifiedBusiness} ({enrichment.BusinessType})"
                        : enrichment.IdentifiedBusiness;
                    Logger.LogDebug("[LocalLlama] Web enrichment: '{Payee}' → {Description}", 
                        context.PayeeName, payeeDescription);
                }
            }
            
            // The chain-of-thought description runs only when enrichment gave nothing and the
            // setting is on; it can cost an extra model call (see GetPayeeDescriptionAsync).
            if (string.IsNullOrEmpty(payeeDescription) && _settings.EnableChainOfThought)
            {
                payeeDescription = await GetPayeeDescriptionAsync(context.PayeeName, ct);
                if (!string.IsNullOrEmpty(payeeDescription))
                {
                    Logger.LogDebug("[LocalLlama] Chain-of-Thought: '{Payee}' = {Description}",
                        context.PayeeName, payeeDescription);
                }
            }

            // A non-null description selects the prompt variant that carries it; both variants use
            // the Local3B prompt mode.
            var prompt = payeeDescription is not null
                ? _promptBuilder.BuildCategorizationPromptWithDescription(context, payeeDescription, leafCategories, accountNames, PromptMode.Local3B)
                : _promptBuilder.BuildCategorizationPrompt(context, leafCategories, accountNames, PromptMode.Local3B);

            // The stopwatch covers only the generation call, and its elapsed time goes into each
            // audit record below.
            var llmSw = Stopwatch.StartNew();
            var response = await _llamaService.GenerateAsync(prompt.SystemMessage, prompt.UserMessage, ct);
            llmSw.Stop();

            // The validator checks the raw response against the same leaf list and account names
            // used in the prompt, so the filtering above also bounds what counts as valid.
            var result = _validator.Validate(response, leafCategories, accountNames, Name, Tier);

            // Only return if we got a valid suggestion with reasonable confidence
            if (!result.IsValid || result.Suggestion is null)
            {
                Logger.LogDebug("[LocalLlama] Validation failed: {Reason}", result.ErrorReason);
                _auditLogger?.LogLLMRequest(Name, context.PayeeName, prompt.SystemMessage, prompt.UserMessage,
                    response, false, null, 0m, null, result.ErrorReason, llmSw.Elapsed);
                return CreateEmptySuggestion();
            }

            var suggestion = result.Suggestion;
            
            // The floor is 0.70: a validated 0.65 is discarded and logged with its reason, while
            // 0.70 passes.
            if (suggestion.Confidence < MinConfidenceFloor)
            {
                Logger.LogDebug("Confidence {Confidence:P0} below floor {Floor:P0} for '{Payee}', returning empty",
                    suggestion.Confidence, MinConfidenceFloor, context.PayeeName);
                _auditLogger?.LogLLMRequest(Name, context.PayeeName, prompt.SystemMessage, prompt.UserMessage,
                    response, false, suggestion.SuggestedCategoryFullPath, suggestion.Confidence,
                    suggestion.Reasoning, $"Confidence {suggestion.Confidence:P0} below floor {MinConfidenceFloor:P0}", llmSw.Elapsed);
                return CreateEmptySuggestion();
            }
            
            // Resolution may rewrite the path to the stored category's canonical form or flag it
            // as new; the audit record receives the resolved values, not the raw ones.
            var resolvedSuggestion = ResolveCategoryId(suggestion, categories);
            
            _auditLogger?.LogLLMRequest(Name, context.PayeeName, prompt.SystemMessage, prompt.UserMessage,
                response, true, resolvedSuggestion.SuggestedCategoryFullPath,
                resolvedSuggestion.Confidence, resolvedSuggestion.Reasoning, null, llmSw.Elapsed);
            
            // Log category resolution if the result isn't the same as the LLM's raw output
            if (suggestion.SuggestedCategoryFullPath != resolvedSuggestion.SuggestedCategoryFullPath)
            {
                // The first argument is the model's raw path, or empty when it had none. The last
                // argument tells whether resolution found a category id.
                _auditLogger?.LogCategoryResolution(
                    suggestion.SuggestedCategoryFullPath ?? "",
                    resolvedSuggestion.SuggestedCategoryFullPath,
                    resolvedSuggestion.SuggestedCategoryId,
                    1.0m, // Simplified similarity score
                    resolvedSuggestion.SuggestedCategoryId.HasValue);
            }

            Logger.LogInformation("Local LLama categorized '{Payee}' as '{Category}' with confidence {Confidence:P0}",
                context.PayeeName, resolvedSuggestion.SuggestedCategoryName ?? "Unknown", resolvedSuggestion.Confidence);

            return resolvedSuggestion;
        }
        catch (TimeoutException tex)
        {
            // Timeouts are logged as warnings and other exceptions as errors. Both write an audit
            // record with empty prompts and zero elapsed time, because the prompt may not exist at
            // that point.
            Logger.LogWarning(tex, "Local LLama categorization timed out for '{Payee}'", context.PayeeName);
            _auditLogger?.LogLLMRequest(
                Name,
                context.PayeeName,
                "",
                "",
                null,
                false,
                null,
                0m,
                null,
                $"Timeout: {tex.Message}",
                TimeSpan.Zero);
            return CreateEmptySuggestion();
        }
        catch (Exception ex)
        {
            // Any other exception raised inside the try, cancellation included, ends here and
            // yields an empty suggestion rather than propagating.
            Logger.LogError(ex, "Error during local LLama categorization for '{Payee}'", context.PayeeName);
            _auditLogger?.LogLLMRequest(
                Name,
                context.PayeeName,
                "",
                "",
                null,
                false,
                null,
                0m,
                null,
                $"Error: {ex.Message}",
                TimeSpan.Zero);
            return CreateEmptySuggestion();
        }
    }

    /// <summary>
    /// Upper bound on transactions per model call. E.g. 7 expenses and 2 incomes give expense
    /// batches of 3, 3 and 1, then one income batch of 2.
    /// </summary>
    private const int MaxBatchSize = 3;

    /// <summary>
    /// Returns one suggestion per input, in input order. A pre-pass decodes prefixes and screens
    /// payees, then the remaining items are split by sign, chunked and sent one chunk per prompt. A
    /// chunk that throws is retried item by item through CategorizeAsync.
    /// </summary>
    public override async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        if (contexts.Count == 0)
            return Array.Empty<CategorizationSuggestionDto>();

        // Results are written by original index, so prefix decoding, batches and fallback can fill
        // slots in any order.
        var results = new CategorizationSuggestionDto[contexts.Count];
        // Categories and accounts are loaded once for the whole run. These calls are outside any
        // try, so repository errors reach the caller.
        var categories = await GetCategoriesAsync(ct);
        var accounts = await GetAccountsAsync(ct);

        var contextsToProcess = new List<(CategorizationContextDto Context, int Index)>();
        var prefixDecodedCount = 0;
        var skippedCount = 0;
        
        for (var i = 0; i < contexts.Count; i++)
        {
            var ctx = contexts[i];
            
            // Uses the same prefix rules and 0.92 confidence as CategorizeAsync; a decoded path
            // with no stored category falls through to the payee check.
            var prefixResult = DecodePayeePrefix(ctx.OriginalPayeeName) ?? DecodePayeePrefix(ctx.PayeeName);
            if (prefixResult != null)
            {
                var matchedCategory = FindCategoryByPath(prefixResult.Value.Category, categories);
                if (matchedCategory != null)
                {
                    results[i] = new CategorizationSuggestionDto
                    {
                        SuggestedCategoryId = matchedCategory.Id.Value,
                        SuggestedCategoryName = matchedCategory.Name,
                        SuggestedCategoryFullPath = matchedCategory.GetFullPath(),
                        Confidence = 0.92m,
                        Reasoning = $"Known payment processor: {prefixResult.Value.PaymentProcessor}",
                        ProviderName = Name,
                        ProviderTier = Tier
                    };
                    prefixDecodedCount++;
                    continue;
                }
            }
            
            if (!IsCategorizablePayee(ctx.PayeeName))
            {
                results[i] = CreateEmptySuggestion();
                skippedCount++;
                continue;
            }
            
            // The original index travels with the context so that batch results can be placed back
            // in the right slot.
            contextsToProcess.Add((ctx, i));
        }
        
        Logger.LogDebug("[LocalLlama] Batch pre-process: {Decoded} prefix-decoded, {Skipped} skipped, {ToProcess} for LLM",
            prefixDecodedCount, skippedCount, contextsToProcess.Count);

        // When the pre-pass settled every item, no prompt is built and the model is not called.
        if (contextsToProcess.Count == 0)
            return results;

        var enrichments = new Dictionary<int, PayeeEnrichmentResult>();
        // Enrichment requests for all pending payees run concurrently through Task.WhenAll and are
        // keyed by original index, with null results left out. A failure from any of them
        // propagates, because this runs outside the per-batch try.
        if (_payeeEnrichmentService?.IsAvailable == true)
        {
            var enrichmentTasks = contextsToProcess.Select(async x =>
            {
                var enrichment = await _payeeEnrichmentService.EnrichPayeeAsync(x.Context.PayeeName, ct);
                return (Index: x.Index, Enrichment: enrichment);
            });
            
            var enrichmentResults = await Task.WhenAll(enrichmentTasks);
            foreach (var (index, enrichment) in enrichmentResults)
            {
                if (enrichment != null)
                    enrichments[index] = enrichment;
            }
            
            Logger.LogDebug("[LocalLlama] Batch web enrichment: {Enriched}/{Total} payees identified",
                enrichments.Count, contextsToProcess.Count);
        }

        var parentIds = categories
            .Where(c => c.ParentId != null)
            .Select(c => c.ParentId!.Value)
            .ToHashSet();

        var accountNames = accounts
            .Where(a => a.IsActive)
            .Select(a => a.Name)
            .ToList();
        
        // Starts from the items already finished so that progress counts include prefix-decoded
        // and skipped transactions.
        var processedCount = prefixDecodedCount + skippedCount;

        // Split by sign; a zero amount goes with income, matching CategorizeAsync.
        var expenses = contextsToProcess.Where(x => x.Context.Amount < 0).ToList();
        var income = contextsToProcess.Where(x => x.Context.Amount >= 0).ToList();

        // Applies the same leaf, non-system and type filters as CategorizeAsync, computed once for
        // each sign.
        var expenseCategories = categories
            .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
            .Where(c => c.Type is CategoryType.Expense or CategoryType.CostOfGoodsSold or CategoryType.OtherExpense)
            .Select(c => c.GetFullPath())
            .ToList();

        var incomeCategories = categories
            .Where(c => !c.IsSystem && !parentIds.Contains(c.Id.Value))
            .Where(c => c.Type is CategoryType.Income or CategoryType.OtherIncome)
            .Select(c => c.GetFullPath())
            .ToList();
        
        // Exclusions are read from the first context only and applied to every batch; lists on
        // later contexts are not consulted.
        var excludedPrefixes = contexts.FirstOrDefault()?.ExcludedCategoryPrefixes;
        if (excludedPrefixes?.Count > 0)
        {
            expenseCategories = expenseCategories
                .Where(path => !excludedPrefixes.Any(prefix => 
                    path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                .ToList();
            incomeCategories = incomeCategories
                .Where(path => !excludedPrefixes.Any(prefix => 
                    path.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        Logger.LogDebug("[LocalLlama] Batch split: {ExpenseCount} expenses ({ExpenseCats} cats), {IncomeCount} income ({IncomeCats} cats)",
            expenses.Count, expenseCategories.Count, income.Count, incomeCategories.Count);

        // Each entry carries its chunk, the category list for its sign and a label used in logs;
        // expense batches are queued before income ones.
        var batches = new List<(List<(CategorizationContextDto Context, int Index)> Batch, List<string> LeafCategories, string Type)>();
        
        foreach (var chunk in expenses.Chunk(MaxBatchSize))
            batches.Add((chunk.ToList(), expenseCategories, "Expense"));
        
        foreach (var chunk in income.Chunk(MaxBatchSize))
            batches.Add((chunk.ToList(), incomeCategories, "Income"));

        Logger.LogInformation("[LocalLlama] Batch processing {Total} transactions in {BatchCount} batches (max {BatchSize} per batch)",
            contexts.Count, batches.Count, MaxBatchSize);

        var totalBatches = batches.Count;
        var batchNumber = 0;

        foreach (var (batch, leafCategories, type) in batches)
        {
            // Checked before each batch and outside the try, so cancellation between batches ends
            // the method with an exception instead of a fallback.
            ct.ThrowIfCancellationRequested();
            batchNumber++;
            
            try
            {
                var batchContexts = batch.Select(b => b.Context).ToList();
                var batchIndices = batch.Select(b => b.Index).ToList();

                Logger.LogDebug("[LocalLlama] Processing {Type} batch {BatchNum}/{TotalBatches} with {Count} items",
                    type, batchNumber, totalBatches, batchContexts.Count);

                var prompt = _promptBuilder.BuildBatchPrompt(batchContexts, leafCategories, accountNames, PromptMode.Local3B);
                var response = await _llamaService.GenerateAsync(prompt.SystemMessage, prompt.UserMessage, ct);

                // The validator is told how many items to expect, but the length of its array can
                // still differ from the batch size.
                var validationResults = _validator.ValidateBatch(response, batchContexts.Count, leafCategories, accountNames, Name, Tier);

                // Results pair with items by position and the loop is bounded by both lengths. If
                // the validator returns 2 results for a 3-item batch, the third slot stays null
                // here and the final loop fills it.
                for (var i = 0; i < validationResults.Length && i < batchIndices.Count; i++)
                {
                    // A null suggestion is replaced by an empty one before the floor check.
                    var suggestion = validationResults[i].Suggestion ?? CreateEmptySuggestion();

                    if (suggestion.Confidence < MinConfidenceFloor)
                    {
                        Logger.LogDebug("Batch: Confidence {Confidence:P0} below floor {Floor:P0}, returning empty",
                            suggestion.Confidence, MinConfidenceFloor);
                        suggestion = CreateEmptySuggestion();
                    }
                    else
                    {
                        suggestion = ResolveCategoryId(suggestion, categories);
                    }

                    results[batchIndices[i]] = suggestion;
                    processedCount++;
                }

                // Reports the batch number, the batch count and the running count of items with
                // results, including those from the pre-pass.
                progress?.Report((batchNumber, totalBatches, processedCount));
            }
            catch (Exception ex)
            {
                // Any exception in a batch sends each of its items through CategorizeAsync. That
                // repeats prefix decoding, screening and enrichment per item and may make one
                // model call each.
                Logger.LogWarning(ex, "[LocalLlama] Batch {BatchNum} failed, falling back to sequential", batchNumber);

                foreach (var (ctx, index) in batch)
                {
                    try
                    {
                        results[index] = await CategorizeAsync(ctx, ct);
                    }
                    catch
                    {
                        // CategorizeAsync catches most errors itself; this guard covers those
                        // raised before its try, such as a failure while loading categories.
                        results[index] = CreateEmptySuggestion();
                    }
                    processedCount++;
                }

                progress?.Report((batchNumber, totalBatches, processedCount));
            }
        }

        // Fills any slot still null, e.g. after a short validator result, so the caller never
        // receives a null entry.
        for (var i = 0; i < results.Length; i++)
        {
            results[i] ??= CreateEmptySuggestion();
        }

        Logger.LogInformation("[LocalLlama] Batch processing complete: {Processed}/{Total} transactions",
            processedCount, contexts.Count);

        return results;
    }

    /// <summary>
    /// Maps a model path to a stored category. Transfer and new-category suggestions, and
    /// suggestions with no path, are returned unchanged.
    /// </summary>
    private CategorizationSuggestionDto ResolveCategoryId(
        CategorizationSuggestionDto suggestion,
        IReadOnlyList<Category> categories)
    {
        if (suggestion.IsTransferSuggestion || suggestion.IsNewCategorySuggestion)
            return suggestion;

        if (string.IsNullOrEmpty(suggestion.SuggestedCategoryFullPath))
            return suggestion;

        var matchedCategory = FindBestCategoryMatch(suggestion.SuggestedCategoryFullPath, categories);
        
        if (matchedCategory != null)
        {
            // On a match, the id, name and canonical full path all come from the stored category,
            // replacing the model's spelling.
            return suggestion with
            {
                SuggestedCategoryId = matchedCategory.Id.Value,
                SuggestedCategoryName = matchedCategory.Name,
                SuggestedCategoryFullPath = matchedCategory.GetFullPath()
            };
        }

        // When nothing matches, the suggestion is kept as given but flagged as a new-category
        // suggestion; no id is set here.
        return suggestion with { IsNewCategorySuggestion = true };
    }

    /// <summary>
    /// Tries four stages in order and returns at the first hit: exact full path, exact name,
    /// last-segment match, then fuzzy score. Each stage takes the first matching category in list
    /// order; all comparisons ignore case.
    /// </summary>
    private Category? FindBestCategoryMatch(string categoryPath, IReadOnlyList<Category> categories)
    {
        if (string.IsNullOrWhiteSpace(categoryPath) || categories.Count == 0)
            return null;

        var exactMatch = categories.FirstOrDefault(c => 
            c.GetFullPath().Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        var nameMatch = categories.FirstOrDefault(c => 
            c.Name.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (nameMatch != null)
            return nameMatch;

        // Takes the last segment of the model's path and accepts the first category whose full
        // path has that segment at any level, so 'Dining:Restaurants' can match 'Food &
        // Dining:Restaurants' or any other path containing a 'Restaurants' segment.
        var lastSegment = categoryPath.Split(':').Last().Trim();
        var segmentMatch = categories.FirstOrDefault(c => 
            c.GetFullPath().Split(':').Any(s => s.Equals(lastSegment, StringComparison.OrdinalIgnoreCase)));
        if (segmentMatch != null)
            return segmentMatch;

        // Scores every category with CalculateSimilarity on lower-cased full paths. Only scores of
        // at least 0.7 count, and ties keep the earlier category; null results when none
        // qualifies.
        var normalizedPath = categoryPath.Trim().ToLowerInvariant();
        Category? bestMatch = null;
        var bestScore = 0.0;

        foreach (var cat in categories)
        {
            var fullPath = cat.GetFullPath().ToLowerInvariant();
            var similarity = CalculateSimilarity(normalizedPath, fullPath);
            
            if (similarity > bestScore && similarity >= 0.7)
            {
                bestScore = similarity;
                bestMatch = cat;
            }
        }

        return bestMatch;
    }

    /// <summary>
    /// Returns 1.0 for equal strings, fixed scores for containment, otherwise the share of matching
    /// words. The callers pass lower-cased text, which matters because the Contains checks are
    /// case-sensitive.
    /// </summary>
    private static double CalculateSimilarity(string s1, string s2)
    {
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
            return 0;

        if (s1 == s2) return 1.0;
        
        // 'groceries' inside 'food:groceries' gives 0.85; the reverse direction, where the model's
        // text holds the whole candidate path, gives 0.75.
        if (s2.Contains(s1)) return 0.85;
        if (s1.Contains(s2)) return 0.75;

        // Splits on spaces and the listed separators, so 'food & dining:restaurants' becomes food,
        // dining, restaurants.
        var words1 = s1.Split(new[] { ' ', '&', '-', '_', ':', '/' }, StringSplitOptions.RemoveEmptyEntries);
        var words2 = s2.Split(new[] { ' ', '&', '-', '_', ':', '/' }, StringSplitOptions.RemoveEmptyEntries);

        if (words1.Length == 0 || words2.Length == 0) return 0;

        var matchingWords = 0;
        foreach (var w1 in words1)
        {
            foreach (var w2 in words2)
            {
                if (w1.Equals(w2, StringComparison.OrdinalIgnoreCase) ||
                    w1.StartsWith(w2, StringComparison.OrdinalIgnoreCase) ||
                    w2.StartsWith(w1, StringComparison.OrdinalIgnoreCase))
                {
                    // A word counts once at most, on its first equal or prefix partner, so
                    // repeated words in s2 do not inflate the score.
                    matchingWords++;
                    break;
                }
            }
        }

        // Divides by the longer word count. 'food:restaurant' against 'food & dining:restaurants'
        // has 2 matching words (the second by prefix) out of max(2, 3), about 0.67, which is below
        // the 0.7 cut in FindBestCategoryMatch.
        return (double)matchingWords / Math.Max(words1.Length, words2.Length);
    }

    /// <summary>
    /// Stored descriptions are keyed by the trimmed, upper-cased payee, so ' abc shop' and 'ABC
    /// SHOP' share one entry. A hit skips the model; on a miss, a non-empty model answer is stored
    /// for next time.
    /// </summary>
    private async Task<string?> GetPayeeDescriptionAsync(string payeeName, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return null;

        var normalizedPayee = payeeName.Trim().ToUpperInvariant();

        if (_learningRepository is not null)
        {
            var cachedDescription = await _learningRepository.GetPayeeDescriptionAsync(normalizedPayee, ct);
            if (!string.IsNullOrEmpty(cachedDescription))
            {
                Logger.LogDebug("[LocalLlama] Using cached description for '{Payee}': {Description}",
                    payeeName, cachedDescription);
                return cachedDescription;
            }
        }

        // Only the model call and the store are covered by this try, and a failure yields null, so
        // CategorizeAsync builds the prompt without a description. The repository read above is
        // outside it.
        try
        {
            var description = await _llamaService.DescribePayeeAsync(payeeName, ct);
            
            if (!string.IsNullOrEmpty(description) && _learningRepository is not null)
            {
                await _learningRepository.SetPayeeDescriptionAsync(normalizedPayee, description, ct);
                Logger.LogDebug("[LocalLlama] Cached new description for '{Payee}': {Description}",
                    payeeName, description);
            }
            
            return description;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[LocalLlama] Failed to get description for '{Payee}'", payeeName);
            return null;
        }
    }

    /// <summary>
    /// The fast path reads without the lock. The check is repeated after the lock is acquired, so
    /// callers that waited reuse the list the first caller just loaded instead of loading again.
    /// </summary>
    private async Task<IReadOnlyList<Category>> GetCategoriesAsync(CancellationToken ct)
    {
        if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
            return _categoriesCache;

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
                return _categoriesCache;

            _categoriesCache = (await _categoryRepository.GetAllAsync(ct)).ToList();
            // Five-minute lifetime; InvalidateCache forces an earlier reload.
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
        if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
            return _accountsCache;

        // Without an account repository an empty list is returned on each call and nothing is
        // cached, so prompts carry no account names.
        if (_accountRepository == null)
            return Array.Empty<Account>();

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_accountsCache != null && DateTime.UtcNow < _accountsCacheExpiry)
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

    /// <summary>
    /// Compares a noise score built from code-like traits with a brand score built from
    /// recognisable-name traits. The payee is kept when the brand score is at least the noise
    /// score, or when noise is at most 1. Names shorter than three characters after trimming are
    /// rejected.
    /// </summary>
    private static bool IsCategorizablePayee(string payeeName)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return false;

        var trimmed = payeeName.Trim();
        
        if (trimmed.Length < 3)
            return false;

        var score = 0;

        var digitCount = trimmed.Count(char.IsDigit);
        // 'ABC 1234' has 4 digits in 8 characters, a share of 0.5, which is above 0.3 and adds 2.
        if ((double)digitCount / trimmed.Length > 0.3) score += 2;
        if (Regex.IsMatch(trimmed, @"\d{5,}")) score += 2;
        if (Regex.IsMatch(trimmed, @"[A-Z]{2,4}\d{4,}", RegexOptions.IgnoreCase)) score++;
        if (trimmed.Length > 50) score++;

        var upperName = trimmed.ToUpperInvariant();
        if (new[] { "POS ", "ACH ", "CHECKCARD ", "DEBIT ", "CREDIT ", "PURCHASE ", 
                    "WITHDRAWAL ", "DEPOSIT ", " AUTH ", " REF ", " ID:" }.Any(code => upperName.Contains(code))) 
            score++;
        // Eight hex characters, a dash or underscore, then four more, as at the start of a GUID,
        // adds 2.
        if (Regex.IsMatch(trimmed, @"[0-9a-f]{8}[-_][0-9a-f]{4}", RegexOptions.IgnoreCase)) score += 2;
        // Counts characters that are neither letters nor digits, apart from space, ampersand,
        // apostrophe and hyphen; more than three of them add 1.
        if (trimmed.Count(c => !char.IsLetterOrDigit(c) && c != ' ' && c != '&' && c != '\'' && c != '-') > 3) score++;

        var letters = trimmed.Where(char.IsLetter).ToArray();
        // The vowel test needs at least four letters; under 15% vowels, e.g. 1 vowel in 7 letters,
        // adds 1.
        if (letters.Length >= 4)
        {
            var vowelCount = letters.Count(c => "AEIOUaeiou".Contains(c));
            var vowelRatio = (double)vowelCount / letters.Length;
            if (vowelRatio < 0.15) score++;
        }

        var roughScore = 0;
        
        // Brand hits use Contains on the upper-cased name, so short entries such as 'ATT', 'CITI'
        // or 'ROSS' also match inside longer words. Any hit adds 3.
        if (new[] { "AMAZON", "WALMART", "TARGET", "COSTCO", "KROGER", "PUBLIX", "SAFEWAY", "ALBERTSONS",
                    "STARBUCKS", "DUNKIN", "MCDONALD", "WENDYS", "TACO BELL", "CHIPOTLE", "SUBWAY", "CHICK-FIL-A",
                    "CVS", "WALGREENS", "RITE AID", "PHARMACY", "NETFLIX", "SPOTIFY", "HULU", "DISNEY",
                    "APPLE", "GOOGLE", "MICROSOFT", "ADOBE", "SHELL", "EXXON", "CHEVRON", "BP ", "MOBIL", "SPEEDWAY", "WAWA", "SHEETZ",
                    "HOME DEPOT", "LOWES", "MENARDS", "ACE HARDWARE", "UBER", "LYFT", "DOORDASH", "GRUBHUB", "INSTACART",
                    "VERIZON", "ATT", "T-MOBILE", "SPRINT", "COMCAST", "XFINITY", "CHASE", "WELLS FARGO", "BANK OF AMERICA", "CITI", "CAPITAL ONE", "DISCOVER",
                    "VENMO", "PAYPAL", "ZELLE", "CASH APP", "DOLLAR", "FIVE BELOW", "ROSS", "TJ MAXX", "MARSHALLS", "BURLINGTON",
                    "PETCO", "PETSMART", "CHEWY", "AUTOZONE", "OREILLY", "ADVANCE AUTO", "JIFFY LUBE", "PLANET FITNESS", "LA FITNESS", "YMCA", "EQUINOX" }.Any(brand => upperName.Contains(brand)))
        {
            roughScore += 3;
        }
        
        // A suffix counts when it appears anywhere, or when the name ends with it minus its
        // leading space, so 'LLC' at the very end still counts.
        if (new[] { " INC", " LLC", " CORP", " CO ", " STORE", " SHOP", " MARKET", " RESTAURANT", " CAFE", " DINER" }
            .Any(suffix => upperName.Contains(suffix) || upperName.EndsWith(suffix.TrimStart())))
        {
            roughScore++;
        }
        
        if (char.IsUpper(trimmed[0]))
        {
            if (letters.Any(c => "AEIOUaeiou".Contains(c))) roughScore++;
        }

        // 'STARBUCKS STORE 12345' scores noise 2 (five-digit run) and brand 5 (brand 3, ' STORE'
        // 1, capital with vowels 1), so it is kept. 'ACH 98765432 XQZ' scores noise 5 (digit share
        // 0.5 adds 2, digit run 2, 'ACH ' 1) and brand 1, so it is rejected.
        return roughScore >= score || score <= 1;
    }

    /// <summary>
    /// The same floor applies to the single and batch paths; suggestions strictly below 0.70 become
    /// empty.
    /// </summary>
    private static readonly decimal MinConfidenceFloor = 0.70m;

    /// <summary>
    /// Decodes common payment processor prefixes to extract merchant name and category hints.
    /// E.g., "TST* CHEESE BLVD" → { Category: "Food & Dining:Restaurants", MerchantName: "CHEESE BLVD" }
    /// </summary>
    private static (string PaymentProcessor, string MerchantName, string Category)? DecodePayeePrefix(string? payeeName)
    {
        // Matching uses the trimmed, upper-cased copy, while merchant names are cut from the
        // original text so their casing is kept. Checks run top to bottom and the first hit wins,
        // so the Uber Eats and marketplace Amazon forms must stay above the broader Uber and
        // Amazon checks.
        if (string.IsNullOrWhiteSpace(payeeName)) return null;
        
        var upper = payeeName.Trim().ToUpperInvariant();
        
        // Toast POS: TST* prefix indicates a restaurant POS transaction
        if (upper.StartsWith("TST*") || upper.StartsWith("TST "))
        {
            var merchantName = payeeName.Substring(4).Trim().TrimStart('*', ' ');
            return ("Toast POS", merchantName, "Food & Dining:Restaurants");
        }
        
        // Square: SQ* prefix indicates payment via Square terminal
        if (upper.StartsWith("SQ *") || upper.StartsWith("SQ*") || upper.StartsWith("SQUARE *"))
        {
            // 'SQUARE *' is eight characters, so 'SQUARE *COFFEE' gives the merchant 'COFFEE'. A
            // name no longer than the prefix gets 'Square Merchant'.
            var prefixLen = upper.StartsWith("SQUARE") ? 8 : 4;
            var merchantName = payeeName.Length > prefixLen 
                ? payeeName.Substring(prefixLen).Trim().TrimStart('*', ' ')
                : "Square Merchant";
            return ("Square", merchantName, "Shopping:General Merchandise");
        }
        
        // Amazon variations
        if (upper.Contains("AMZN MKTP") || upper.Contains("AMAZON MKTP") || upper.Contains("AMZN MARKETPLACE"))
        {
            // The marketplace and digital forms are matched anywhere in the text; the later
            // plain-Amazon check only matches at the start.
            return ("Amazon Marketplace", "Amazon", "Shopping:Online Shopping");
        }
        if (upper.Contains("AMZN DIGITAL") || upper.Contains("AMAZON DIGITAL") || upper.Contains("AMZN.COM/BILL"))
        {
            return ("Amazon Digital", "Amazon Digital", "Shopping:Online Shopping");
        }
        if (upper.StartsWith("AMAZON") || upper.StartsWith("AMZN"))
        {
            return ("Amazon", "Amazon", "Shopping:Online Shopping");
        }
        
        // PayPal merchant payments
        if (upper.StartsWith("PAYPAL *") || upper.StartsWith("PP*") || upper.StartsWith("PP *"))
        {
            var prefixLen = upper.StartsWith("PAYPAL") ? 8 : 3;
            var merchantName = payeeName.Length > prefixLen 
                ? payeeName.Substring(prefixLen).Trim().TrimStart('*', ' ')
                : "PayPal";
            return ("PayPal", merchantName, "Shopping:General Merchandise");
        }
        
        // Apple purchases
        if (upper.Contains("APPLE.COM/BILL") || upper.Contains("APPLE.COM BILL") || upper.Contains("APPLE.COM/US"))
        {
            return ("Apple", "Apple Subscription", "Software & Subscriptions");
        }
        if (upper.Contains("APPLECARD") || upper.Contains("APPLE CARD"))
        {
            return ("Apple Card", "Apple Card Payment", "Financial:Credit Card Payment");
        }
        if (upper.Contains("APPLE STORE") || upper.Contains("APPLE RETAIL"))
        {
            return ("Apple", "Apple Store", "Shopping:Electronics");
        }
        
        // Google purchases
        if (upper.StartsWith("GOOGLE *") || upper.StartsWith("GOOGLE*"))
        {
            var merchantName = payeeName.Substring(7).Trim().TrimStart('*', ' ');
            // Storage, Drive and other Google charges share one category; only YouTube changes the
            // merchant name.
            if (upper.Contains("STORAGE") || upper.Contains("DRIVE"))
                return ("Google", merchantName, "Bills & Utilities:Subscriptions");
            if (upper.Contains("YOUTUBE"))
                return ("Google", "YouTube", "Bills & Utilities:Subscriptions");
            return ("Google", merchantName, "Bills & Utilities:Subscriptions");
        }
        
        // Streaming services
        if (upper.Contains("NETFLIX")) return ("Netflix", "Netflix", "Bills & Utilities:Streaming Services");
        if (upper.Contains("SPOTIFY")) return ("Spotify", "Spotify", "Bills & Utilities:Streaming Services");
        if (upper.Contains("HULU")) return ("Hulu", "Hulu", "Bills & Utilities:Streaming Services");
        if (upper.Contains("DISNEY+") || upper.Contains("DISNEY PLUS") || upper.Contains("DISNEYPLUS")) 
            return ("Disney+", "Disney+", "Bills & Utilities:Streaming Services");
        if (upper.Contains("HBO MAX") || upper.Contains("MAX.COM")) 
            return ("HBO Max", "HBO Max", "Bills & Utilities:Streaming Services");
        
        // Food delivery
        if (upper.Contains("UBER EATS") || upper.Contains("UBEREATS"))
            return ("Uber Eats", "Uber Eats", "Food & Dining:Food Delivery");
        if (upper.Contains("DOORDASH") || upper.Contains("DOOR DASH"))
            return ("DoorDash", "DoorDash", "Food & Dining:Food Delivery");
        if (upper.Contains("GRUBHUB") || upper.Contains("GRUB HUB"))
            return ("Grubhub", "Grubhub", "Food & Dining:Food Delivery");
        if (upper.Contains("INSTACART")) 
            return ("Instacart", "Instacart", "Food & Dining:Groceries");
        
        // Rideshare
        if (upper.Contains("UBER") && !upper.Contains("EATS"))
        {
            // Reached only when no Uber Eats form matched above. 'TRIP' or 'RIDE' changes just the
            // merchant label, not the category.
            if (upper.Contains("TRIP") || upper.Contains("RIDE"))
                return ("Uber", "Uber Ride", "Transportation:Rideshare");
            return ("Uber", "Uber", "Transportation:Rideshare");
        }
        if (upper.Contains("LYFT"))
            return ("Lyft", "Lyft", "Transportation:Rideshare");

        // Gas stations
        if (upper.Contains("SHELL"))
        {
            // 'SHELL' alone is not enough. Without OIL, GAS or SERVICE, the name continues to the
            // checks below and may end as null.
            if (upper.Contains("OIL") || upper.Contains("GAS") || upper.Contains("SERVICE"))
                return ("Shell", "Shell Gas", "Auto & Transport:Gas & Fuel");
        }
        if (upper.Contains("EXXON") || upper.Contains("EXXONMOBIL"))
            return ("Exxon", "Exxon", "Auto & Transport:Gas & Fuel");
        if (upper.Contains("CHEVRON"))
            return ("Chevron", "Chevron", "Auto & Transport:Gas & Fuel");
        if (upper.Contains("SPEEDWAY"))
            return ("Speedway", "Speedway", "Auto & Transport:Gas & Fuel");
        if (upper.Contains("WAWA"))
            return ("Wawa", "Wawa", "Auto & Transport:Gas & Fuel");
        if (upper.Contains("SHEETZ"))
            return ("Sheetz", "Sheetz", "Auto & Transport:Gas & Fuel");
        
        // Retail
        if (upper.Contains("WM SUPERCENTER") || upper.Contains("WAL-MART") || upper.Contains("WALMART"))
            return ("Walmart", "Walmart", "Shopping:General Merchandise");
        if (upper.Contains("COSTCO WHSE") || upper.Contains("COSTCO"))
            return ("Costco", "Costco", "Shopping:Wholesale Clubs");
        if (upper.Contains("TARGET"))
            return ("Target", "Target", "Shopping:General Merchandise");
        
        // Payment apps - these are transfers, not purchases
        if (upper.Contains("VENMO"))
            return ("Venmo", "Venmo Transfer", "Transfer");
        // Payment apps map to a bare 'Transfer' path. It becomes a suggestion only if
        // FindCategoryByPath finds a category by that name, or one whose path contains it.
        if (upper.Contains("ZELLE"))
            return ("Zelle", "Zelle Transfer", "Transfer");
        
        // Null means no known prefix or brand, and the caller goes on to payee screening and the
        // model.
        return null;
    }

    /// <summary>
    /// Resolves a decoded path in four stages, returning at the first hit: exact full path, name
    /// equal to the last segment, root-and-child lookup, then substring of a full path. Case is
    /// ignored throughout.
    /// </summary>
    private static Category? FindCategoryByPath(string categoryPath, IReadOnlyList<Category> categories)
    {
        if (string.IsNullOrWhiteSpace(categoryPath) || categories.Count == 0)
            return null;

        var exactMatch = categories.FirstOrDefault(c => 
            c.GetFullPath().Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // For 'Food & Dining:Restaurants' the child name is 'Restaurants'; any category with that
        // name is accepted, even one under a different parent.
        var parts = categoryPath.Split(':');
        var childName = parts.Last().Trim();
        
        var nameMatch = categories.FirstOrDefault(c => 
            c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));
        if (nameMatch != null)
            return nameMatch;
            
        // Needs a root category named like the first segment. Its child with the last segment's
        // name is preferred, and otherwise the root itself is returned; a one-segment path such as
        // 'Transfer' skips this step.
        if (parts.Length >= 2)
        {
            var parentName = parts[0].Trim();
            var parentMatch = categories.FirstOrDefault(c => 
                c.ParentId == null && c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));
            
            if (parentMatch != null)
            {
                var childMatch = categories.FirstOrDefault(c => 
                    c.ParentId == parentMatch.Id && c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));
                if (childMatch != null)
                    return childMatch;
                    
                return parentMatch;
            }
        }

        // As a last resort, takes the first category whose full path contains the child name as a
        // substring, e.g. 'Groceries' matching 'Food:Groceries Delivery'.
        return categories.FirstOrDefault(c => 
            c.GetFullPath().Contains(childName, StringComparison.OrdinalIgnoreCase));
    }
}
