using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Implementation of the categorization batch coordinator.
/// </summary>
public class CategorizationBatchCoordinator : ICategorizationBatchCoordinator
{
    private readonly IMediator _mediator;
    private readonly ITransactionProcessorService _processorService;
    private readonly ILogger<CategorizationBatchCoordinator> _logger;

    /// <summary>
    /// Minimum confidence threshold for auto-applying AI categorizations.
    /// </summary>
    private const decimal MinAIConfidence = 0.5m;

    /// <summary>
    /// Maps AI-suggested category names to actual system category names.
    /// The AI may suggest generic names like "Coffee Shop" when we have specific ones like "Coffee & Cafes".
    /// </summary>
    private static readonly Dictionary<string, string> CategoryNameMap = new(StringComparer.OrdinalIgnoreCase)
    {
        // Generic → Specific mappings
        ["Fast Food"] = "Fast Food",
        ["Coffee Shop"] = "Coffee & Cafes",
        ["Coffee Shops"] = "Coffee & Cafes",
        ["Restaurants"] = "Restaurants",
        ["Gas_Station"] = "Gas & Fuel",
        ["Gas"] = "Gas & Fuel",
        ["Mobile"] = "Phone",
        ["Internet"] = "Internet",
        ["Utilities"] = "Electric",
        ["Salary"] = "Salary & Wages",
        ["Paycheck"] = "Salary & Wages",
        ["Gaming"] = "Games & Apps",
        ["Streaming"] = "Streaming Services",
        ["Online"] = "Shopping",
        ["Banking"] = "Transfers"
    };

    /// <summary>
    /// Income category names that should never be assigned to expense transactions.
    /// These are leaf category names (after the "Category : " prefix is stripped).
    /// </summary>
    private static readonly HashSet<string> IncomeCategoryNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Salary",
        "Paycheck",
        "Salary & Wages",
        "Income",
        "Wages",
        "Interest",
        "Interest Earned",
        "Dividends",
        "Refund",
        "Refunds",
        "Bonus",
        "Commission",
        "Revenue",
        "Business Revenue",
        "Rental Income",
        "Investment Income",
        "Consulting"
    };

    public CategorizationBatchCoordinator(
        IMediator mediator,
        ITransactionProcessorService processorService,
        ILogger<CategorizationBatchCoordinator> logger)
    {
        _mediator = mediator;
        _processorService = processorService;
        _logger = logger;
    }

    /// <summary>
    /// Maps a raw AI suggestion to a validated category name, applying guardrails:
    /// 1. Maps generic AI names to specific system names (e.g., "Coffee Shop" → "Coffee & Cafes")
    /// 2. Blocks income categories on expense transactions
    /// 3. Blocks expense-only categories on income transactions
    /// Returns a null category name if the suggestion should be rejected entirely.
    /// </summary>
    private (string? CategoryName, bool WasBlocked, string? BlockReason) ValidateAndMapCategory(
        PendingTransactionDto transaction,
        string? suggestedCategoryName,
        decimal confidence)
    {
        // Null or empty suggestions return (null, false, null), so an absent suggestion is a
        // rejection and never counts as blocked.
        if (string.IsNullOrEmpty(suggestedCategoryName))
            return (null, false, null);

        // Step 1: Map generic names to specific system categories
        var mappedName = CategoryNameMap.TryGetValue(suggestedCategoryName, out var mapped)
            ? mapped
            : suggestedCategoryName;

        // Step 2: Determine if transaction is an expense (negative amount = debit/withdrawal)
        var isExpense = transaction.Amount < 0;
        // Both the raw and mapped names are checked, so "Paycheck" is caught even though it maps
        // to "Salary & Wages", and the raw name still counts if a map entry ever points elsewhere.
        var isIncomeCategory = IsIncomeCategory(suggestedCategoryName) || IsIncomeCategory(mappedName);

        // Step 3: Block income categories on expense transactions
        if (isExpense && isIncomeCategory)
        {
            _logger.LogWarning(
                "[Guardrail] Blocked income category '{Category}' for expense '{Payee}' (Amount: {Amount:C})",
                suggestedCategoryName, transaction.DisplayName, transaction.Amount);
            // The reason quotes the raw suggested name rather than the mapped one, so it matches
            // what the assistant returned.
            return (null, true, $"Blocked '{suggestedCategoryName}' - income category cannot be assigned to expense");
        }

        // Step 4: Block expense-only categories on income transactions
        var isIncome = transaction.Amount > 0;
        // This is substring matching, so "Rent" also matches "Parenting" or "Current", and "gas"
        // matches "Vegas"; such names are blocked on income too.
        var isExpenseOnlyCategory = IsExpenseOnlyCategory(suggestedCategoryName) || IsExpenseOnlyCategory(mappedName);
        // A zero amount is neither expense nor income, so neither guardrail applies and the mapped
        // name is returned unchanged.
        if (isIncome && isExpenseOnlyCategory)
        {
            _logger.LogWarning(
                "[Guardrail] Blocked expense category '{Category}' for income '{Payee}' (Amount: {Amount:C})",
                suggestedCategoryName, transaction.DisplayName, transaction.Amount);
            return (null, true, $"Blocked '{suggestedCategoryName}' - expense category cannot be assigned to income");
        }

        // A name absent from CategoryNameMap passes through as suggested; existence in the
        // category tree is not checked here.
        return (mappedName, false, null);
    }

    /// <summary>
    /// Checks if a category name is an income category that shouldn't be used on expenses.
    /// </summary>
    private static bool IsIncomeCategory(string? categoryName)
    {
        if (string.IsNullOrEmpty(categoryName))
            return false;

        if (IncomeCategoryNames.Contains(categoryName))
            return true;

        // Also check for partial matches (e.g., "Salary" in "Salary & Wages")
        var name = categoryName.ToLowerInvariant();
        // Only "interest" uses StartsWith, so "Interest Earned" matches but "Mortgage Interest"
        // does not and stays usable on expenses.
        return (name.Contains("income") && !name.Contains("income tax")) || name.Contains("salary")
            || name.Contains("paycheck") || name.Contains("wages")
            || name.Contains("dividend") || name.StartsWith("interest");
    }

    /// <summary>
    /// Checks if a category is expense-only (should never apply to income).
    /// </summary>
    private static bool IsExpenseOnlyCategory(string? categoryName)
    {
        if (string.IsNullOrEmpty(categoryName) || IsIncomeCategory(categoryName))
            return false;

        var name = categoryName.ToLowerInvariant();
        // Common expense categories that shouldn't apply to income
        return name.Contains("groceries") || name.Contains("gas")
            || name.Contains("restaurant") || name.Contains("fast food")
            || name.Contains("coffee") || name.Contains("utilities")
            || name.Contains("rent") || name.Contains("mortgage")
            || name.Contains("insurance") || name.Contains("subscription");
    }

    /// <inheritdoc />
    public async Task<BatchApplyResult> ApplyDecisionsAsync(
        IReadOnlyList<UserDecision> decisions,
        CancellationToken ct = default)
    {
        _logger.LogInformation("[BatchCoordinator] ApplyDecisionsAsync called with {Count} decisions", decisions.Count);

        // An empty input returns a result with no errors rather than failing, so callers cannot
        // tell "nothing to do" from "all filtered".
        if (decisions.Count == 0)
        {
            _logger.LogWarning("[BatchCoordinator] Received 0 decisions, returning early");
            return new BatchApplyResult { CategorizedCount = 0 };
        }

        // Log the breakdown of decisions
        var withCategory = decisions.Count(d => d.SelectedCategoryId.HasValue);
        // Skip and UseAI may both be true, and a decision with a category can also be flagged, so
        // these counts may overlap and need not add up to the total.
        var useAI = decisions.Count(d => d.UseAI);
        var skipped = decisions.Count(d => d.Skip);
        _logger.LogInformation("[BatchCoordinator] Before filter: {WithCategory} with CategoryId, {UseAI} UseAI=true, {Skip} Skip=true",
            withCategory, useAI, skipped);

        // Defense in depth: filter out any UseAI or Skip decisions that may have been passed
        // These cannot be applied via ApplyAssistantDecisionsCommand and would fail
        var validDecisions = decisions
            .Where(d => d.SelectedCategoryId.HasValue && !d.UseAI && !d.Skip)
            .ToList();

        _logger.LogInformation("[BatchCoordinator] After filter: {Count} decisions to apply", validDecisions.Count);

        // Reached when every decision lacked a category or was flagged UseAI or Skip, e.g. 3
        // decisions, all Skip, gives 0 to apply.
        if (validDecisions.Count == 0)
        {
            _logger.LogWarning("[BatchCoordinator] All decisions filtered out, returning early");
            return new BatchApplyResult { CategorizedCount = 0 };
        }

        try
        {
            // All valid decisions go in one command, so an exception fails the whole batch and
            // none of them are reported as applied.
            var result = await _mediator.Send(new ApplyAssistantDecisionsCommand
            {
                Decisions = validDecisions
            }, ct);

            _logger.LogInformation("Applied {Count} user decisions, saved {Patterns} patterns", result.CategorizedCount, result.PatternsSaved);
            return BatchApplyResult.Success(result.CategorizedCount, result.PatternsSaved);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying user decisions");
            // Only the exception message reaches the caller; the stack trace goes to the log only.
            return BatchApplyResult.Error(ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<BatchApplyResult> ApplyAutoMatchedAsync(
        IReadOnlyList<AutoAppliedItem> autoApplied,
        CancellationToken ct = default)
    {
        if (autoApplied.Count == 0)
        {
            return new BatchApplyResult { CategorizedCount = 0 };
        }

        // A single command applies every auto-matched item, so one failure returns an error for
        // the whole list.
        try
        {
            // Convert AutoAppliedItem to UserDecision for applying
            var decisions = autoApplied.Select(item => new UserDecision
            {
                TransactionId = item.TransactionId,
                SelectedCategoryId = item.CategoryId,
                SelectedCategoryPath = item.CategoryPath,
                RememberChoice = false,
                CategoryMethod = item.Source.ToString(),
                CategoryConfidence = 1.0m // Auto-matched items have high confidence
            }).ToList();

            var result = await _mediator.Send(new ApplyAssistantDecisionsCommand
            {
                Decisions = decisions
            }, ct);

            _logger.LogInformation("Applied {Count} auto-matched categories", result.CategorizedCount);
            // PatternsSaved is reported as 0 because RememberChoice is false for every converted
            // item.
            return BatchApplyResult.Success(result.CategorizedCount, 0);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying auto-matched categories");
            return BatchApplyResult.Error(ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<AIBatchProcessingResult> ProcessAIRequestsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        CancellationToken ct = default,
        IProgress<AIBatchProgress>? progress = null)
    {
        if (transactions.Count == 0)
        {
            return new AIBatchProcessingResult { ProcessedCount = 0, CategorizedCount = 0 };
        }

        var processedCount = 0;
        var categorizedCount = 0;
        var lowConfidenceCount = 0;
        var errorCount = 0;
        var errors = new List<string>();

        _logger.LogInformation("Starting AI processing for {Count} transactions", transactions.Count);

        foreach (var transaction in transactions)
        {
            // Cancellation is checked only between transactions; one already in progress is
            // cancelled through ct, which lands in the catch below and counts as an error.
            if (ct.IsCancellationRequested)
            {
                _logger.LogInformation("AI processing cancelled after {Count} transactions", processedCount);
                break;
            }

            // Counted before the suggestion call, so a failing or cancelled transaction is still
            // counted as processed.
            processedCount++;
            var transactionName = transaction.DisplayName ?? transaction.PayeeName ?? "Unknown";

            // Report progress
            progress?.Report(new AIBatchProgress
            {
                Current = processedCount,
                Total = transactions.Count,
                CurrentPayee = transactionName,
                Message = $"Processing {transactionName}...",
                CategorizedSoFar = categorizedCount
            });

            try
            {
                // Use the transaction processor service with AI assistance
                var suggestion = await _processorService.GetSuggestionAsync(transaction, ct);

                // A category ID alone is enough even with an empty path. The cutoff is inclusive:
                // 0.5 applies, 0.49 is left uncategorized. ValidateAndMapCategory runs on the
                // suggested name before applying, so guardrails and name mapping apply here too.
                if ((suggestion.SuggestedCategoryId != null || !string.IsNullOrEmpty(suggestion.SuggestedCategoryPath)) && suggestion.Confidence >= MinAIConfidence)
                {
                    // Apply the suggested category
                    var suggestedCategory = suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName;
                    var (mappedCategory, wasBlocked, blockReason) = ValidateAndMapCategory(transaction, suggestedCategory, suggestion.Confidence);
                    if (wasBlocked)
                    {
                        _logger.LogDebug("Suggestion for '{Payee}' not applied: {Reason}", transactionName, blockReason);
                        continue;
                    }
                    suggestedCategory = mappedCategory ?? suggestedCategory;

                    var applyResult = await _mediator.Send(new ApplyAssistantDecisionsCommand
                    {
                        Decisions = [new UserDecision
                        {
                            TransactionId = transaction.Id,
                            SelectedCategoryId = suggestion.SuggestedCategoryId,
                            SelectedCategoryPath = suggestedCategory,
                            RememberChoice = false, // AI suggestions shouldn't auto-save as rules
                            CategoryMethod = suggestion.ProviderName ?? suggestion.Source.ToString(),
                            CategoryConfidence = suggestion.Confidence
                        }]
                    }, ct);

                    // A suggestion that passed the cutoff but was not applied by the command
                    // increments neither categorizedCount nor lowConfidenceCount, so the counts
                    // can sum to less than processedCount.
                    if (applyResult.CategorizedCount > 0)
                    {
                        categorizedCount++;
                        _logger.LogDebug(
                            "AI categorized '{Payee}' as '{Category}' ({Confidence}%) via {Provider}",
                            transactionName, suggestedCategory, (int)(suggestion.Confidence * 100),
                            suggestion.ProviderName ?? "Unknown");
                    }
                }
                else
                {
                    // Confidence below threshold or no suggestion - leave as uncategorized
                    lowConfidenceCount++;
                    _logger.LogDebug(
                        "No valid suggestion for '{Payee}' (Confidence: {Confidence}%, HasId: {HasId}, HasPath: {HasPath})",
                        transactionName, suggestion.Confidence * 100, suggestion.SuggestedCategoryId != null, !string.IsNullOrEmpty(suggestion.SuggestedCategoryPath));
                }
            }
            catch (Exception ex)
            {
                // One failing transaction does not stop the loop; the rest are still processed and
                // each failure adds one message.
                errorCount++;
                errors.Add($"Failed to process '{transactionName}': {ex.Message}");
                _logger.LogWarning(ex, "AI categorization failed for transaction {Id}", transaction.Id);
            }
        }

        _logger.LogInformation(
            "AI processing complete: {Processed} processed, {Categorized} categorized, {LowConfidence} low confidence, {Errors} errors",
            processedCount, categorizedCount, lowConfidenceCount, errorCount);

        // Errors holds one entry per caught failure, so its count equals ErrorCount.
        return new AIBatchProcessingResult
        {
            ProcessedCount = processedCount,
            CategorizedCount = categorizedCount,
            LowConfidenceCount = lowConfidenceCount,
            ErrorCount = errorCount,
            Errors = errors
        };
    }
}
