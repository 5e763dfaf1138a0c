using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Rules;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for processing pending transactions and suggesting categories.
/// Uses a priority pipeline: Rules → Payee History → AI → Web-Enriched AI
/// </summary>
public class TransactionProcessorService : ITransactionProcessorService
{
    private readonly ICategorizationRuleEngine _ruleEngine;
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly RenlaRa.Domain.Categorization.ICategoryRepository _categoryRepository;
    private readonly ISimilarPayeeMatcher _similarPayeeMatcher;
    private readonly ITransactionRepository? _transactionRepository;
    private readonly IAICategorizationService? _aiService;
    private readonly IWebResearchService? _webResearchService;
    private readonly ILogger<TransactionProcessorService> _logger;

    /// <summary>
    /// Confidence threshold for auto-apply. Suggestions at or above this confidence
    /// are automatically applied without user confirmation.
    /// </summary>
    private static readonly decimal HighConfidenceThreshold = 0.95m;

    /// <summary>
    /// Minimum confidence to suggest a category. Below this threshold, the transaction
    /// is flagged for manual review.
    /// </summary>
    private static readonly decimal MinUsableConfidence = 0.70m;

    /// <summary>
    /// Specification for detecting Amazon transactions (generic or seller-specific).
    /// Amazon transactions are excluded from high-confidence auto-apply because
    /// each purchase is likely for a different product and should be reviewed manually.
    /// </summary>
    private static readonly AmazonTransactionSpecification s_amazonSpec = new();

    /// <summary>
    /// Cached transaction history mappings for word-based fuzzy matching fallback.
    /// Loaded lazily on first use.
    /// </summary>
    private IReadOnlyList<PayeeCategoryMapping>? _txHistoryMappings;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionProcessorService"/> class.
    /// </summary>
    /// <param name="ruleEngine">The rule engine for evaluating categorization rules.</param>
    /// <param name="payeeMasterRepository">Repository for accessing payee history.</param>
    /// <param name="categoryRepository">Repository for accessing category information.</param>
    /// <param name="similarPayeeMatcher">Service for finding similar payees.</param>
    /// <param name="transactionRepository">Repository for direct transaction-table category lookups as fallback.</param>
    /// <param name="logger">Logger for diagnostic output.</param>
    /// <param name="aiService">Optional AI service for category suggestions (used when available).</param>
    /// <param name="webResearchService">Optional web research service for entity research (used when available).</param>
    public TransactionProcessorService(
        ICategorizationRuleEngine ruleEngine,
        IPayeeMasterRepository payeeMasterRepository,
        RenlaRa.Domain.Categorization.ICategoryRepository categoryRepository,
        ISimilarPayeeMatcher similarPayeeMatcher,
        ILogger<TransactionProcessorService> logger,
        ITransactionRepository? transactionRepository = null,
        IAICategorizationService? aiService = null,
        IWebResearchService? webResearchService = null)
    {
        _ruleEngine = ruleEngine;
        _payeeMasterRepository = payeeMasterRepository;
        _categoryRepository = categoryRepository;
        _similarPayeeMatcher = similarPayeeMatcher;
        _transactionRepository = transactionRepository;
        _aiService = aiService;
        _webResearchService = webResearchService;
        _logger = logger;
    }

    #region Single Transaction Processing

    /// <summary>
    /// Gets a category suggestion for a single transaction using the priority pipeline.
    /// </summary>
    /// <param name="transaction">The pending transaction to categorize.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A transaction suggestion with confidence and source.</returns>
    public async Task<TransactionSuggestion> GetSuggestionAsync(
        PendingTransactionDto transaction,
        CancellationToken ct = default)
    {
        // 1. Try rules first (highest priority - deterministic)
        var ruleSuggestion = await TryRulesAsync(transaction, ct);
        // Each step returns early at 0.95 or above, so the slower sources further down, and the
        // AI, only run when nothing cheaper was certain enough.
        if (ruleSuggestion.Confidence >= HighConfidenceThreshold)
        {
            return ruleSuggestion;
        }

        // 2. Try payee history (fast, reliable for recurring payees)
        var historySuggestion = await TryPayeeHistoryAsync(transaction, ct);
        if (historySuggestion.Confidence >= HighConfidenceThreshold)
        {
            return historySuggestion;
        }

        // 3. Try similar payee matching
        var similarSuggestion = await TrySimilarPayeesAsync(transaction, ct);
        if (similarSuggestion.Confidence >= HighConfidenceThreshold)
        {
            return similarSuggestion;
        }

        // 4. Return best available suggestion from simple sources
        var bestSuggestion = GetBestSuggestion(ruleSuggestion, historySuggestion, similarSuggestion);

        // 5. Try AI for unknown/low-confidence payees
        if (_aiService != null)
        {
            var aiSuggestion = await TryAIAsync(transaction, ct);
            if (aiSuggestion.Confidence >= HighConfidenceThreshold)
            {
                return aiSuggestion;
            }

            // Use AI if it's better than simple sources
            bestSuggestion = GetBestSuggestion(bestSuggestion, aiSuggestion);
        }

        // 6. If still low confidence and web research available, try web-enriched AI
        if (_webResearchService != null && bestSuggestion.Confidence < MinUsableConfidence)
        {
            var webEnrichedSuggestion = await TryWebEnrichedAIAsync(transaction, ct);
            // The web-enriched result replaces the best so far only when it is strictly more
            // confident. On a tie, the earlier source is kept.
            if (webEnrichedSuggestion.Confidence > bestSuggestion.Confidence)
            {
                return webEnrichedSuggestion;
            }
        }

        return bestSuggestion;
    }

    /// <summary>
    /// Gets a fast category suggestion using only rules and payee history (no AI).
    /// Used for real-time categorization as the user types.
    /// </summary>
    /// <param name="transaction">The pending transaction to categorize.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A transaction suggestion from non-AI sources.</returns>
    public async Task<TransactionSuggestion> GetFastSuggestionAsync(
        PendingTransactionDto transaction,
        CancellationToken ct = default)
    {
        // Priority 1: Rules
        var ruleSuggestion = await TryRulesAsync(transaction, ct);
        // The fast path stops at the usable minimum of 0.70 rather than 0.95, trading accuracy for
        // speed.
        if (ruleSuggestion.Confidence >= MinUsableConfidence)
        {
            return ruleSuggestion;
        }

        // Priority 2: Payee history
        var historySuggestion = await TryPayeeHistoryAsync(transaction, ct);
        if (historySuggestion.Confidence >= MinUsableConfidence)
        {
            return historySuggestion;
        }

        // Priority 3: Similar payees (for real-time use)
        var similarSuggestion = await TrySimilarPayeesAsync(transaction, ct);

        // The best of the three is returned even when it is below 0.70, or Empty if none carries a
        // category.
        return GetBestSuggestion(ruleSuggestion, historySuggestion, similarSuggestion);
    }

    #endregion

    #region Batch Processing

    /// <summary>
    /// Processes a batch of pending transactions and generates suggestions.
    /// </summary>
    /// <param name="transactions">The transactions to process.</param>
    /// <param name="useAI">Whether to use AI for unknown payees.</param>
    /// <param name="useWebSearch">Whether to use web search for enrichment.</param>
    /// <param name="progress">Optional progress reporting.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Processing result with suggestions for all transactions.</returns>
    public async Task<TransactionProcessingResult> ProcessBatchAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        bool useAI = true,
        bool useWebSearch = false,
        IProgress<TransactionProcessingProgress>? progress = null,
        CancellationToken ct = default)
    {
        var results = new List<ProcessedTransactionDto>();
        var counters = new ProcessingCounters();

        for (int i = 0; i < transactions.Count; i++)
        {
            ct.ThrowIfCancellationRequested();

            var transaction = transactions[i];
            progress?.Report(new TransactionProcessingProgress
            {
                Current = i + 1,
                Total = transactions.Count,
                CurrentPayee = transaction.PayeeName,
                CurrentStep = "Processing"
            });

            TransactionSuggestion suggestion;

            if (useAI)
            {
                // Use full pipeline with AI
                suggestion = await GetSuggestionAsync(transaction, ct);
            }
            else
            {
                // Fast mode - rules and history only
                suggestion = await GetFastSuggestionAsync(transaction, ct);
            }

            // The counters are updated from the pipeline's result before any enrichment, so they
            // record the source that produced it.
            UpdateCounters(counters, suggestion);

            // Optional web search enrichment for low-confidence results
            if (useWebSearch && suggestion.Confidence < MinUsableConfidence)
            {
                var enrichedSuggestion = await TryWebEnrichedAIAsync(transaction, ct);
                if (enrichedSuggestion.Confidence > suggestion.Confidence)
                {
                    suggestion = enrichedSuggestion;
                    counters.WebEnriched++;
                }
            }

            // Auto-apply comes from the suggestion itself, while review depends only on the 0.70
            // threshold. A suggestion between 0.70 and 0.95 is therefore neither marked for review
            // here nor necessarily auto-applied.
            var autoApplied = suggestion.ShouldAutoApply;
            var requiresReview = suggestion.Confidence < MinUsableConfidence;

            if (requiresReview)
            {
                counters.RequiresManualReview++;
            }

            results.Add(new ProcessedTransactionDto
            {
                TransactionId = transaction.Id,
                Suggestion = suggestion,
                AutoApplied = autoApplied,
                RequiresManualReview = requiresReview
            });
        }

        // The final report always says Complete with Current equal to Total, even for an empty
        // batch.
        progress?.Report(new TransactionProcessingProgress
        {
            Current = transactions.Count,
            Total = transactions.Count,
            CurrentStep = "Complete"
        });

        return new TransactionProcessingResult
        {
            TotalProcessed = transactions.Count,
            RuleMatched = counters.RuleMatched,
            HistoryMatched = counters.HistoryMatched,
            AICategorized = counters.AICategorized,
            WebEnriched = counters.WebEnriched,
            RequiresManualReview = counters.RequiresManualReview,
            Results = results
        };
    }

    #endregion

    #region Suggestion Pipeline Steps

    /// <summary>
    /// Evaluates categorization rules for the transaction.
    /// </summary>
    private async Task<TransactionSuggestion> TryRulesAsync(
        PendingTransactionDto transaction,
        CancellationToken ct)
    {
        try
        {
            var context = new TransactionContext
            {
                TransactionId = transaction.Id,
                PayeeName = transaction.PayeeName,
                Amount = transaction.Amount,
                Date = transaction.Date,
                Memo = transaction.Memo
            };

            var result = await _ruleEngine.EvaluateAsync(context, ct);

            // Any rule result without a category id, including a null result, falls through to
            // Empty. The confidence comes from the rule engine itself.
            if (result?.SuggestedCategoryId != null)
            {
                _logger.LogDebug(
                    "Rule match for '{Payee}': {Category}",
                    transaction.PayeeName,
                    result.SuggestedCategoryFullPath);

                return TransactionSuggestion.FromRule(
                    result.SuggestedCategoryId.Value,
                    result.SuggestedCategoryName ?? "",
                    result.SuggestedCategoryFullPath ?? "",
                    result.ProviderName ?? "Rule",
                    result.Confidence);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and turned into Empty so the pipeline moves on to the next
            // source. This catch also catches cancellation, so a cancelled token does not stop the
            // rule step.
            _logger.LogWarning(ex, "Rule evaluation failed for {TransactionId}", transaction.Id);
        }

        return TransactionSuggestion.Empty;
    }

    /// <summary>
    /// Looks up category from payee history with confidence scoring.
    /// If no exact match, uses a transaction-direction-aware vote from recent transactions.
    /// </summary>
    private async Task<TransactionSuggestion> TryPayeeHistoryAsync(
        PendingTransactionDto transaction,
        CancellationToken ct)
    {
        try
        {
            // Step 1: Try exact/partial payee master match
            var match = await _payeeMasterRepository.FindMatchingAsync(transaction.PayeeName, ct);
            if (match?.DefaultCategoryId != null)
            {
                var category = await _categoryRepository.GetByIdAsync(match.DefaultCategoryId, ct);
                var categoryName = category?.Name ?? "";
                // If the stored default category no longer exists, the suggestion still carries
                // its id at 0.95, with an empty name and path.
                var categoryPath = category?.GetFullPath() ?? categoryName;

                _logger.LogDebug(
                    "Payee history match for '{Payee}': CategoryId {CategoryId}, Category '{CategoryName}'",
                    transaction.PayeeName,
                    match.DefaultCategoryId.Value,
                    categoryName);

                // An exact payee-master hit scores exactly 0.95, which meets the auto-apply
                // threshold, so callers stop here and skip every later step.
                return TransactionSuggestion.FromHistory(
                    match.DefaultCategoryId.Value,
                    categoryName,
                    categoryPath,
                    0.95m);
            }

            // Step 1b: Try alias-based lookup for common payee abbreviations
            // e.g., "AMZN" → "AMAZON"
            var normalizedPayee = PayeeMaster.NormalizeName(transaction.PayeeName);
            // The alias table works on upper case while names are compared in lower case, so the
            // result is lowered again. That lets the inequality check below spot a real alias
            // change.
            var resolvedAlias = PayeeAliasResolver.ResolveAliases(
                normalizedPayee.ToUpperInvariant()).ToLowerInvariant();

            // This lookup is skipped when no alias changed the name, so the same payee is not
            // searched twice. An alias hit scores 0.92 rather than 0.95, so it is never
            // auto-applied.
            if (resolvedAlias != normalizedPayee && !string.IsNullOrEmpty(resolvedAlias))
            {
                var aliasMatch = await _payeeMasterRepository.FindMatchingAsync(resolvedAlias, ct);
                if (aliasMatch?.DefaultCategoryId != null)
                {
                    var aliasCategory = await _categoryRepository.GetByIdAsync(aliasMatch.DefaultCategoryId, ct);
                    var aliasName = aliasCategory?.Name ?? "";
                    var aliasPath = aliasCategory?.GetFullPath() ?? aliasName;

                    _logger.LogDebug(
                        "Alias-resolved payee match for '{Payee}' → '{Alias}': Category '{CategoryName}'",
                        transaction.PayeeName,
                        resolvedAlias,
                        aliasName);

                    return TransactionSuggestion.FromHistory(
                        aliasMatch.DefaultCategoryId.Value,
                        aliasName,
                        aliasPath,
                        0.92m);
                }
            }

            // Step 2: No master match — fall back to direct transaction table lookup
            if (_transactionRepository != null)
            {
                // The display name only widens the search when it is present and differs from the
                // raw payee name. Otherwise null is passed so the same name is not searched twice.
                var displayName = !string.IsNullOrEmpty(transaction.DisplayName)
                    && transaction.DisplayName != transaction.PayeeName
                    ? PayeeMaster.NormalizeName(transaction.DisplayName)
                    : null;

                var categorizedTxns = await _transactionRepository.FindCategorizedByPayeeAsync(
                    normalizedPayee,
                    resolvedAlias != normalizedPayee ? resolvedAlias : null,
                    displayName,
                    maxResults: 50,
                    ct);

                if (categorizedTxns.Count > 0)
                {
                    // Step 3: Transaction-direction-aware voting
                    var voteResult = await VoteOnCategoryAsync(categorizedTxns, transaction.PayeeName, transaction.Amount, ct);
                    // A vote yields zero confidence only when there is no usable category, so the
                    // word-matching fallback below runs only in that case.
                    if (voteResult.Confidence > 0m)
                    {
                        return voteResult;
                    }
                }
            }

            // Step 4: Final fallback - word-based fuzzy matching
            // Loaded lazily on first use
            if (_txHistoryMappings == null)
            {
                _txHistoryMappings = await _payeeMasterRepository.GetCategoryMappingsFromTransactionHistoryAsync(ct);
            }

            if (_txHistoryMappings.Count > 0)
            {
                var (matchedKey, wordScore) = PayeeWordMatcher.FindBestMatch(
                    normalizedPayee,
                    _txHistoryMappings.Select(m => m.NormalizedName),
                    minThreshold: 0.55m);

                // The matcher is asked with minScore 0.55, but only scores of 0.70 or more are
                // accepted, so candidates between 0.55 and 0.70 are found and then dropped.
                if (matchedKey != null && wordScore >= 0.70m)
                {
                    // matchedKey came from this same list of normalized names, so First finds an
                    // entry; if several mappings share that name, the first one in list order
                    // wins.
                    var wordMatch = _txHistoryMappings.First(m => m.NormalizedName == matchedKey);
                    var wordCategory = await _categoryRepository.GetByIdAsync(
                        new CategoryId(wordMatch.CategoryId), ct);

                    if (wordCategory != null)
                    {
                        _logger.LogDebug(
                            "Word fuzzy match for '{Payee}': '{Matched}' -> '{Category}' (score: {Score:P0})",
                            transaction.PayeeName,
                            wordMatch.DisplayName,
                            wordCategory.Name,
                            wordScore);

                        // Map word-match score (0.70-1.00) to confidence range (0.82-0.85)
                        var confidence = 0.75m + wordScore * 0.10m;

                        return TransactionSuggestion.FromHistory(
                            wordMatch.CategoryId,
                            wordCategory.Name,
                            wordCategory.GetFullPath(),
                            confidence);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in this method, including one raised after an earlier step has partly
            // run, yields Empty.
            _logger.LogWarning(ex, "Payee history lookup failed for {TransactionId}", transaction.Id);
        }

        return TransactionSuggestion.Empty;
    }

    /// <summary>
    /// Builds a category vote from categorized transactions using two factors:
    /// 1. Direction filter: income for deposits, expenses for withdrawals (when any exist)
    /// 2. Recency weight: recent transactions count more than old ones
    /// </summary>
    private async Task<TransactionSuggestion> VoteOnCategoryAsync(
        IReadOnlyList<Transaction> categorizedTransactions,
        string payeeName,
        decimal transactionAmount,
        CancellationToken ct)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // A zero amount counts as incoming, here and in the filter below, so zero-amount history
        // votes with deposits.
        var isIncoming = transactionAmount >= 0;

        // --- Factor 1: Direction filtering ---
        // If there are transactions of the same direction, use only those.
        // This prevents income-season skew from hijacking expense suggestions.
        var sameDirection = categorizedTransactions
            .Where(t => t.CategoryId != null && (t.Amount.Amount >= 0) == isIncoming)
            .ToList();

        // If no earlier transaction shares the new one's direction, every categorized transaction
        // votes instead. For example, a payee with only past withdrawals still gets a suggestion
        // for its first deposit.
        var basisTransactions = sameDirection.Count > 0 ? sameDirection : categorizedTransactions
            .Where(t => t.CategoryId != null).ToList();

        _logger?.LogDebug(
            "Transaction table vote for '{Payee}': filtered {Total} to {Filtered} by direction ({Direction})",
            payeeName, categorizedTransactions.Count, sameDirection.Count,
            isIncoming ? "income" : "expense");

        // --- Factor 2: Recency-weighted voting ---
        // Recent transactions carry more weight. A category used in the last 6 months
        // has more signal than one used only years ago (which may be outdated).
        var orderedVotes = basisTransactions
            .GroupBy(t => t.CategoryId!)
            .Select(g =>
            {
                // Each transaction adds 3, 2 or 1 by age. Two uses 100 days ago (3 + 3 = 6)
                // outweigh five uses from three years ago (5 × 1 = 5).
                var weightedScore = g.Sum(t => GetRecencyWeight(t.Date, today));
                return new
                {
                    CategoryId = g.Key,
                    WeightedScore = weightedScore,
                    Count = g.Count(),
                    MostRecentDate = g.Max(t => t.Date)
                };
            })
            .OrderByDescending(v => v.WeightedScore)
            .ThenByDescending(v => v.MostRecentDate)
            .ToList();

        if (orderedVotes.Count == 0)
        {
            return TransactionSuggestion.Empty;
        }

        var winner = orderedVotes[0];

        var category = await _categoryRepository.GetByIdAsync(winner.CategoryId, ct);
        if (category == null)
        {
            return TransactionSuggestion.Empty;
        }

        var categoryName = category.Name;
        var categoryPath = category.GetFullPath();

        _logger.LogDebug(
            "Transaction table vote for '{Payee}': " +
            "Category '{CategoryName}' (score {Score:F1}, {Count} occurrences, most recent {Date})",
            payeeName, categoryName, winner.WeightedScore, winner.Count, winner.MostRecentDate);

        return TransactionSuggestion.FromHistory(
            winner.CategoryId.Value,
            categoryName,
            categoryPath,
            confidence: 0.88m);
    }

    /// <summary>
    /// Returns a recency weight for a transaction date.
    /// Recent transactions count more, creating a self-correcting mechanism:
    /// categories that fall out of use gradually lose their influence.
    /// </summary>
    private static decimal GetRecencyWeight(DateOnly transactionDate, DateOnly today)
    {
        // A date after today gives a negative day count, which falls into the top weight of 3.
        var daysAgo = today.DayNumber - transactionDate.DayNumber;

        // The bounds are inclusive: exactly 180 days old still weighs 3, and exactly 365 days old
        // still weighs 2.
        return daysAgo switch
        {
            <= 180 => 3.0m,   // Last 6 months: high signal
            <= 365 => 2.0m,   // 6-12 months: moderate signal
            _      => 1.0m    // Older: low signal
        };
    }


    /// <summary>
    /// Checks for similar payees.
    /// </summary>
    private async Task<TransactionSuggestion> TrySimilarPayeesAsync(
        PendingTransactionDto transaction,
        CancellationToken ct)
    {
        try
        {
            var similar = await _similarPayeeMatcher.FindSimilarPayeesAsync(
                transaction.PayeeName,
                accountId: transaction.AccountId,
                maxResults: 5,
                ct);

            if (similar.Count > 0 && similar[0].CategoryId != null)
            {
                var topMatch = similar[0];
                _logger.LogDebug(
                    "Similar payee match for '{Payee}': {SimilarPayee} ({Score})",
                    transaction.PayeeName,
                    topMatch.PayeeName,
                    topMatch.SimilarityScore);

                return new TransactionSuggestion
                {
                    SuggestedCategoryId = topMatch.CategoryId,
                    SuggestedCategoryName = topMatch.CategoryName,
                    SuggestedCategoryPath = topMatch.CategoryPath,
                    Confidence = topMatch.SimilarityScore * 0.85m,
                    Source = SuggestionSource.Similar,
                    SimilarPayees = similar
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Similar payee lookup failed for {TransactionId}", transaction.Id);
        }

        return TransactionSuggestion.Empty;
    }

    /// <summary>
    /// Uses AI to suggest a category.
    /// </summary>
    private async Task<TransactionSuggestion> TryAIAsync(
        PendingTransactionDto transaction,
        CancellationToken ct)
    {
        if (_aiService == null)
        {
            return TransactionSuggestion.Empty;
        }

        try
        {
            var aiContext = new CategorizationContextDto
            {
                PayeeName = transaction.MerchantName ?? transaction.PayeeName,
                OriginalPayeeName = transaction.PayeeName,
                Amount = transaction.Amount,
                Date = DateOnly.FromDateTime(transaction.Date),
                Memo = transaction.Memo,
                AccountId = transaction.AccountId
            };

            var result = await _aiService.GetSuggestionAsync(aiContext, ct);

            if (result.SuggestedCategoryId != null)
            {
                _logger.LogDebug(
                    "AI suggestion for '{Payee}': {Category} ({Confidence})",
                    transaction.PayeeName,
                    result.SuggestedCategoryFullPath,
                    result.Confidence);

                return new TransactionSuggestion
                {
                    SuggestedCategoryId = result.SuggestedCategoryId,
                    SuggestedCategoryName = result.SuggestedCategoryName,
                    SuggestedCategoryPath = result.SuggestedCategoryFullPath,
                    Confidence = result.Confidence,
                    Source = SuggestionSource.AI,
                    Reasoning = result.Reasoning,
                    ProviderName = result.ProviderName
                };
            }

            // Handle new category suggestions
            if (result.IsNewCategorySuggestion && !string.IsNullOrWhiteSpace(result.SuggestedCategoryName))
            {
                _logger.LogDebug(
                    "AI NEW category suggestion for '{Payee}': {Category} ({Confidence})",
                    transaction.PayeeName,
                    result.SuggestedCategoryFullPath ?? result.SuggestedCategoryName,
                    result.Confidence);

                return new TransactionSuggestion
                {
                    SuggestedCategoryId = null,
                    SuggestedCategoryName = result.SuggestedCategoryName,
                    SuggestedCategoryPath = result.SuggestedCategoryFullPath,
                    Confidence = result.Confidence,
                    Source = SuggestionSource.AI,
                    Reasoning = result.Reasoning,
                    ProviderName = result.ProviderName,
                    IsNewCategorySuggestion = true,
                    SuggestedParentCategoryName = result.SuggestedParentCategoryName
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AI categorization failed for {TransactionId}", transaction.Id);
        }

        return TransactionSuggestion.Empty;
    }

    /// <summary>
    /// Uses AI with web-enriched context for better categorization.
    /// </summary>
    private async Task<TransactionSuggestion> TryWebEnrichedAIAsync(
        PendingTransactionDto transaction,
        CancellationToken ct)
    {
        // Both services must be present and the research service must report itself available,
        // otherwise Empty is returned without any network call.
        if (_webResearchService == null || _aiService == null || !_webResearchService.IsAvailable)
        {
            return TransactionSuggestion.Empty;
        }

        try
        {
            // Step 1: Research the payee
            var research = await _webResearchService.ResearchPayeeAsync(transaction.PayeeName, ct);

            // Without a business description there is nothing to add to the prompt, so the AI is
            // not asked a second time.
            if (!research.Success || string.IsNullOrEmpty(research.BusinessDescription))
            {
                return TransactionSuggestion.Empty;
            }

            _logger.LogDebug(
                "Web research for '{Payee}': {Type} - {Industry}",
                transaction.PayeeName,
                research.BusinessType,
                research.Industry);

            // Step 2: Build enriched memo with research context
            var enrichedMemo = BuildEnrichedMemo(transaction, research);

            // Step 3: Re-evaluate with AI using enriched context
            var aiContext = new CategorizationContextDto
            {
                PayeeName = transaction.MerchantName ?? transaction.PayeeName,
                OriginalPayeeName = transaction.PayeeName,
                Amount = transaction.Amount,
                Date = DateOnly.FromDateTime(transaction.Date),
                Memo = enrichedMemo,
                AccountId = transaction.AccountId
            };

            var result = await _aiService.GetSuggestionAsync(aiContext, ct);

            if (result.SuggestedCategoryId != null)
            {
                _logger.LogDebug(
                    "Web-enriched AI suggestion for '{Payee}': {Category} ({Confidence})",
                    transaction.PayeeName,
                    result.SuggestedCategoryFullPath,
                    result.Confidence);

                return new TransactionSuggestion
                {
                    SuggestedCategoryId = result.SuggestedCategoryId,
                    SuggestedCategoryName = result.SuggestedCategoryName,
                    SuggestedCategoryPath = result.SuggestedCategoryFullPath,
                    Confidence = result.Confidence,
                    Source = SuggestionSource.WebEnriched,
                    Reasoning = result.Reasoning,
                    ProviderName = result.ProviderName,
                    WebSearchMetadata = $"{research.BusinessType}: {research.BusinessDescription}"
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Web-enriched AI failed for {TransactionId}", transaction.Id);
        }

        return TransactionSuggestion.Empty;
    }

    #endregion

    #region Assistant Mode Processing

    /// <summary>
    /// Processes transactions for the Assistant: rules + history, deferring ambiguous ones as DecisionItems.
    /// Auto-applies high-confidence (&gt;=95%) rule/history matches. Defers medium-confidence (&lt;95%) to user.
    /// Queues Amazon transactions for manual review regardless of confidence.
    /// </summary>
    public async Task<AssistantProcessingResult> ProcessForAssistantAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        IProgress<AssistantProgressUpdate>? progress = null,
        CancellationToken ct = default)
    {
        var autoApplied = new List<AutoAppliedItem>();
        var decisionQueue = new List<DecisionItem>();
        int ruleMatched = 0;
        int historyMatched = 0;

        for (int i = 0; i < transactions.Count; i++)
        {
            ct.ThrowIfCancellationRequested();

            var transaction = transactions[i];
            progress?.Report(new AssistantProgressUpdate
            {
                Current = i + 1,
                Total = transactions.Count,
                CurrentPayee = transaction.PayeeName,
                CurrentStep = "Analyzing",
                RuleMatchCount = ruleMatched,
                HistoryMatchCount = historyMatched,
                NeedingDecisionCount = decisionQueue.Count
            });

            // Amazon transactions always go to manual decision queue
            // (each purchase is likely for a different product requiring review)
            var isAmazon = s_amazonSpec.IsSatisfiedBy(transaction.PayeeName, transaction.MerchantName);

            // Step 1: Try rules
            var ruleSuggestion = await TryRulesAsync(transaction, ct);
            // The id check keeps new-category proposals without an id out of auto-apply.
            if (!isAmazon && ruleSuggestion.Confidence >= HighConfidenceThreshold && ruleSuggestion.SuggestedCategoryId.HasValue)
            {
                ruleMatched++;
                autoApplied.Add(new AutoAppliedItem
                {
                    TransactionId = transaction.Id,
                    CategoryId = ruleSuggestion.SuggestedCategoryId.Value,
                    CategoryPath = ruleSuggestion.SuggestedCategoryPath ?? "",
                    Source = SuggestionSource.Rule,
                    MatchedRuleName = ruleSuggestion.MatchedRuleName
                });
                // Skipping to the next transaction means a rule-applied transaction never reaches
                // history or the similar-payee lookup.
                continue;
            }

            // Step 2: Try payee history
            var historySuggestion = await TryPayeeHistoryAsync(transaction, ct);
            if (!isAmazon && historySuggestion.Confidence >= HighConfidenceThreshold && historySuggestion.SuggestedCategoryId.HasValue)
            {
                historyMatched++;
                autoApplied.Add(new AutoAppliedItem
                {
                    TransactionId = transaction.Id,
                    CategoryId = historySuggestion.SuggestedCategoryId.Value,
                    CategoryPath = historySuggestion.SuggestedCategoryPath ?? "",
                    Source = SuggestionSource.History
                });
                continue;
            }

            // Step 3: Find similar payees — always do this
            var similarMatches = await _similarPayeeMatcher.FindSimilarPayeesAsync(
                transaction.PayeeName,
                accountId: transaction.AccountId,
                maxResults: 5,
                ct);

            // Step 4: Pick best suggestion by confidence (not by source priority)
            var bestSuggestion = GetBestSuggestion(ruleSuggestion, historySuggestion);

            // Step 5: Create DecisionItem for user
            var decisionDto = new TransactionDto
            {
                Id = transaction.Id,
                AccountId = transaction.AccountId,
                Date = DateOnly.FromDateTime(transaction.Date),
                PayeeDisplayName = transaction.DisplayName,
                PayeeOriginalName = transaction.PayeeName,
                Amount = transaction.Amount,
                Memo = transaction.Memo ?? transaction.MerchantName,
                Status = transaction.Status,
                AccountName = string.Empty,
                CurrencyCode = "USD",
                BusinessType = "Personal"
            };

            decisionQueue.Add(new DecisionItem
            {
                Transaction = decisionDto,
                BestSuggestion = bestSuggestion.SuggestedCategoryId.HasValue ? bestSuggestion : null,
                SimilarMatches = similarMatches.ToList(),
                BankDescription = transaction.PayeeName
            });
        }

        progress?.Report(new AssistantProgressUpdate
        {
            Current = transactions.Count,
            Total = transactions.Count,
            CurrentStep = "Complete",
            RuleMatchCount = ruleMatched,
            HistoryMatchCount = historyMatched,
            NeedingDecisionCount = decisionQueue.Count
        });

        _logger.LogInformation(
            "Assistant processing complete: {Total} transactions, {Rules} rules, {History} history, {Decisions} decisions",
            transactions.Count, ruleMatched, historyMatched, decisionQueue.Count);

        return new AssistantProcessingResult
        {
            TotalProcessed = transactions.Count,
            RuleMatched = ruleMatched,
            HistoryMatched = historyMatched,
            NeedingDecision = decisionQueue.Count,
            DecisionQueue = decisionQueue,
            AutoApplied = autoApplied
        };
    }

    #endregion

    #region Batch Suggestion Processing (Consolidated)

    /// <summary>
    /// Gets batch suggestions for imported transactions using the full pipeline:
    /// Rules → Payee History → AI (multi-provider with fallback).
    /// </summary>
    /// <param name="transactions">The pending transactions to categorize.</param>
    /// <param name="progress">Optional progress reporting with detailed information.</param>
    /// <param name="useCloudFallback">Whether to continue to cloud providers if local fails.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of transaction-suggestion pairs.</returns>
    public async Task<IReadOnlyList<(PendingTransactionDto Transaction, TransactionSuggestion Suggestion)>> GetBatchSuggestionsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        IProgress<(int completed, int total, string? payee, string? source)>? progress = null,
        bool useCloudFallback = true,
        CancellationToken ct = default)
    {
        // An empty input returns at once, with no logging and no progress reports.
        if (transactions.Count == 0)
        {
            return Array.Empty<(PendingTransactionDto, TransactionSuggestion)>();
        }

        _logger.LogInformation("GetBatchSuggestionsAsync: Processing {Count} transactions", transactions.Count);

        var results = new List<(PendingTransactionDto Transaction, TransactionSuggestion Suggestion)>();
        var needsAI = new List<(PendingTransactionDto Transaction, int ResultsIndex)>();
        var completed = 0;

        // Phase 1: Try rules and history for all transactions
        for (int i = 0; i < transactions.Count; i++)
        {
            ct.ThrowIfCancellationRequested();

            var transaction = transactions[i];
            progress?.Report((completed, transactions.Count, transaction.PayeeName, "[Rules]"));

            // Step 1: Try rules
            var suggestion = await TryRulesAsync(transaction, ct);
            if (suggestion.Confidence >= HighConfidenceThreshold)
            {
                results.Add((transaction, suggestion));
                completed++;
                continue;
            }

            // Step 2: Try payee history
            var historySuggestion = await TryPayeeHistoryAsync(transaction, ct);
            if (historySuggestion.Confidence >= HighConfidenceThreshold)
            {
                results.Add((transaction, historySuggestion));
                completed++;
                continue;
            }

            // Step 3: Try similar payees
            var similarSuggestion = await TrySimilarPayeesAsync(transaction, ct);
            // Similar payees are accepted at 0.70 here, while the single-transaction pipeline
            // needs 0.95 to stop at this step.
            if (similarSuggestion.Confidence >= MinUsableConfidence)
            {
                results.Add((transaction, similarSuggestion));
                completed++;
                continue;
            }

            // Step 4: Store best suggestion so far, queue for AI
            var bestSoFar = GetBestSuggestion(suggestion, historySuggestion, similarSuggestion);
            // The best result so far is stored now, and its index is remembered so the AI phase
            // can overwrite it in place and keep results in input order.
            results.Add((transaction, bestSoFar));
            // Count − 1 is the slot just added. The index stays valid because results are only
            // added to, never removed.
            needsAI.Add((transaction, results.Count - 1));
        }

        _logger.LogInformation("Phase 1 complete: {Categorized} categorized, {NeedsAI} need AI",
            completed, needsAI.Count);

        // Phase 2: AI enrichment for uncertain results
        if (needsAI.Count > 0 && _aiService != null)
        {
            var aiContexts = needsAI.Select(x => new CategorizationContextDto
            {
                PayeeName = x.Transaction.MerchantName ?? x.Transaction.PayeeName,
                OriginalPayeeName = x.Transaction.PayeeName,
                Amount = x.Transaction.Amount,
                Date = DateOnly.FromDateTime(x.Transaction.Date),
                Memo = x.Transaction.Memo,
                AccountId = x.Transaction.AccountId
            }).ToList();

            // The count is copied once, because phase 1 is finished and completed does not change
            // after this point.
            var completedForClosure = completed; // Capture local var for closure
            _logger.LogDebug("[TransactionProcessor] Creating aiProgress wrapper, completedForClosure={Completed}, progress is {Null}",
                completedForClosure, progress == null ? "NULL" : "NOT NULL");
            
            var aiProgress = progress != null ? new Application.AI.Services.DirectProgress<(int completed, int total, string? payee, string? source)>(p => 
            {
                // Offset AI item progress by the items already completed in phase 1
                var finalCompleted = completedForClosure + p.completed;
                _logger.LogDebug("[TransactionProcessor] aiProgress callback: p.completed={PCompleted}, finalCompleted={Final}, total={Total}, payee={Payee}",
                    p.completed, finalCompleted, transactions.Count, p.payee);
                progress.Report((finalCompleted, transactions.Count, p.payee, p.source));
            }) : null;
            
            var aiResults = await _aiService.GetBatchSuggestionsAsync(
                aiContexts,
                useFastProvidersOnly: false,
                progress: aiProgress,
                useCloudFallback: useCloudFallback,
                ct: ct);

            // Update results with AI suggestions where they're usable
            for (int i = 0; i < needsAI.Count; i++)
            {
                var (transaction, resultsIndex) = needsAI[i];
                // aiResults is read by the same index as needsAI, which assumes the service
                // returns one result per context, in the same order.
                var aiResult = aiResults[i];

                // Use AI result if it has a category ID, a new category suggestion, or a category path
                if ((aiResult.SuggestedCategoryId != null || 
                     aiResult.IsNewCategorySuggestion ||
                     !string.IsNullOrEmpty(aiResult.SuggestedCategoryFullPath)) &&
                    aiResult.Confidence >= MinUsableConfidence)
                {
                    var aiSuggestion = new TransactionSuggestion
                    {
                        SuggestedCategoryId = aiResult.SuggestedCategoryId,
                        SuggestedCategoryName = aiResult.SuggestedCategoryName,
                        SuggestedCategoryPath = aiResult.SuggestedCategoryFullPath,
                        Confidence = aiResult.Confidence,
                        Source = SuggestionSource.AI,
                        Reasoning = aiResult.Reasoning,
                        ProviderName = aiResult.ProviderName,
                        IsNewCategorySuggestion = aiResult.IsNewCategorySuggestion,
                        SuggestedParentCategoryName = aiResult.SuggestedParentCategoryName
                    };

                    // AI wins if it has a valid suggestion (don't require confidence comparison)
                    results[resultsIndex] = (transaction, aiSuggestion);
                }
            }
        }

        // The final report passes "Complete" in the payee slot and an empty source.
        progress?.Report((transactions.Count, transactions.Count, "Complete", ""));

        _logger.LogInformation("GetBatchSuggestionsAsync complete: {Count} results", results.Count);
        return results;
    }

    /// <summary>
    /// Builds an enriched memo by combining original memo with web research context.
    /// </summary>
    private static string BuildEnrichedMemo(PendingTransactionDto transaction, WebResearchResult research)
    {
        var parts = new List<string>();

        if (!string.IsNullOrEmpty(transaction.MerchantName))
        {
            parts.Add(transaction.MerchantName);
        }

        if (!string.IsNullOrEmpty(research.BusinessType))
        {
            parts.Add($"Business Type: {research.BusinessType}");
        }

        if (!string.IsNullOrEmpty(research.Industry))
        {
            parts.Add($"Industry: {research.Industry}");
        }

        if (!string.IsNullOrEmpty(research.BusinessDescription))
        {
            // Truncate description to avoid token bloat
            var truncated = research.BusinessDescription.Length > 200
                ? research.BusinessDescription[..200] + "..."
                : research.BusinessDescription;
            parts.Add($"Description: {truncated}");
        }

        // Empty research fields are left out, so the memo can be empty if nothing was found.
        return string.Join("; ", parts);
    }

    /// <summary>
    /// Returns the suggestion with the highest confidence, or Empty if none exist.
    /// IMPORTANT: Only considers suggestions that actually have a category.
    /// </summary>
    private static TransactionSuggestion GetBestSuggestion(
        params TransactionSuggestion[] suggestions)
    {
        // A suggestion counts if it has an id, is a new-category proposal, or has only a path.
        // Among those, the highest confidence wins, and on a tie the earliest argument wins
        // because the sort keeps the original order.
        return suggestions
            .Where(s => s.SuggestedCategoryId != null || 
                       s.IsNewCategorySuggestion || 
                       !string.IsNullOrEmpty(s.SuggestedCategoryPath))
            .OrderByDescending(s => s.Confidence)
            .FirstOrDefault() ?? TransactionSuggestion.Empty;
    }

    #endregion

    #region Helper Methods

    private static void UpdateCounters(ProcessingCounters counters, TransactionSuggestion suggestion)
    {
        // Sources not listed here, such as Similar, are not counted in any of these counters.
        switch (suggestion.Source)
        {
            case SuggestionSource.Rule:
                counters.RuleMatched++;
                break;
            case SuggestionSource.History:
                counters.HistoryMatched++;
                break;
            case SuggestionSource.AI:
                counters.AICategorized++;
                break;
            case SuggestionSource.WebEnriched:
                counters.WebEnriched++;
                break;
        }
    }

    private class ProcessingCounters
    {
        public int RuleMatched;
        public int HistoryMatched;
        public int AICategorized;
        public int WebEnriched;
        public int RequiresManualReview;
    }

    #endregion
}
