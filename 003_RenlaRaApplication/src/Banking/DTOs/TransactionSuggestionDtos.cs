namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// Suggestion for transaction categorization
/// </summary>
public record TransactionSuggestion
{
    // Suggested category info
    public Guid? SuggestedCategoryId { get; init; }
    /// <summary>
    /// Name and path are informational; auto-apply depends only on SuggestedCategoryId being
    /// present.
    /// </summary>
    public string? SuggestedCategoryName { get; init; }
    public string? SuggestedCategoryPath { get; init; }

    // Confidence (0.00 - 1.00)
    public decimal Confidence { get; init; }

    // Source of suggestion
    public SuggestionSource Source { get; init; }

    // Rule that matched (if Source == Rule)
    public string? MatchedRuleName { get; init; }

    // Similar payees from history
    public IReadOnlyList<SimilarPayeeMatch> SimilarPayees { get; init; }

    // Web search results
    public string? WebSearchMetadata { get; init; }

    // AI reasoning/explanation
    public string? Reasoning { get; init; }

    // AI provider that made the suggestion
    public string? ProviderName { get; init; }

    // Is confidence high enough to auto-apply?
    public bool ShouldAutoApply => Confidence >= 0.85m && SuggestedCategoryId.HasValue;

    // Is this a suggestion for a new category that doesn't exist yet?
    public bool IsNewCategorySuggestion { get; init; }

    // Suggested parent category name (for new category suggestions)
    public string? SuggestedParentCategoryName { get; init; }

    /// <summary>
    /// Empty suggestion when no match is found
    /// </summary>
    public static TransactionSuggestion Empty => new()
    {
        Source = SuggestionSource.None,
        Confidence = 0m
    };

    /// <summary>
    /// Create suggestion from rule match
    /// </summary>
    public static TransactionSuggestion FromRule(Guid categoryId, string categoryName, string categoryPath, string ruleName, decimal confidence)
    {
        // Confidence is passed through unchecked; a value of 0.85 or more with this category id
        // makes ShouldAutoApply true.
        return new TransactionSuggestion
        {
            SuggestedCategoryId = categoryId,
            SuggestedCategoryName = categoryName,
            SuggestedCategoryPath = categoryPath,
            Confidence = confidence,
            Source = SuggestionSource.Rule,
            MatchedRuleName = ruleName
        };
    }

    /// <summary>
    /// Create suggestion from history match
    /// </summary>
    public static TransactionSuggestion FromHistory(Guid categoryId, string categoryName, string categoryPath, decimal confidence)
    {
        // Leaves SimilarPayees unset, so it is null unless the caller supplies it.
        return new TransactionSuggestion
        {
            SuggestedCategoryId = categoryId,
            SuggestedCategoryName = categoryName,
            SuggestedCategoryPath = categoryPath,
            Confidence = confidence,
            Source = SuggestionSource.History
        };
    }

    /// <summary>
    /// Create suggestion from NSI merchant database match.
    /// </summary>
    public static TransactionSuggestion FromNSI(Guid categoryId, string categoryName, string categoryPath, string merchantName, decimal confidence)
    {
        // The merchant name goes only into Reasoning; MatchedRuleName stays null because the
        // source is not Rule.
        return new TransactionSuggestion
        {
            SuggestedCategoryId = categoryId,
            SuggestedCategoryName = categoryName,
            SuggestedCategoryPath = categoryPath,
            Confidence = confidence,
            Source = SuggestionSource.NSI,
            Reasoning = $"NSI database match: {merchantName}"
        };
    }
}

/// <summary>
/// Result of processing a transaction through the suggestion pipeline
/// </summary>
public record TransactionProcessingResult
{
    // Overall stats
    public int TotalProcessed { get; init; }
    /// <summary>
    /// These counters are set independently of Results; nothing here requires them to sum to
    /// TotalProcessed.
    /// </summary>
    public int RuleMatched { get; init; }
    public int HistoryMatched { get; init; }
    public int AICategorized { get; init; }
    public int WebEnriched { get; init; }
    public int RequiresManualReview { get; init; }

    // Individual results
    public IReadOnlyList<ProcessedTransactionDto> Results { get; init; } = Array.Empty<ProcessedTransactionDto>();
}

/// <summary>
/// Individual processed transaction result
/// </summary>
public record ProcessedTransactionDto
{
    /// <summary>
    /// Guid.Empty when not set.
    /// </summary>
    public Guid TransactionId { get; init; }
    /// <summary>
    /// Defaults to the Empty suggestion (Source None, Confidence 0), so a result built without a
    /// suggestion never auto-applies.
    /// </summary>
    public TransactionSuggestion Suggestion { get; init; } = TransactionSuggestion.Empty;
    public bool AutoApplied { get; init; }
    /// <summary>
    /// Set separately from AutoApplied; the shown code does not forbid both being true.
    /// </summary>
    public bool RequiresManualReview { get; init; }
    public string? ErrorMessage { get; init; }
}

/// <summary>
/// Progress information for batch categorization
/// </summary>
public record TransactionProcessingProgress
{
    public int Current { get; init; }
    public int Total { get; init; }
    /// <summary>
    /// Empty-string defaults keep these non-null for display, unlike Message, which has no default.
    /// </summary>
    public string CurrentPayee { get; init; } = string.Empty;
    public string CurrentStep { get; init; } = string.Empty;
    public string Message { get; init; }
    /// <summary>
    /// Integer division truncates toward zero, e.g. Current 2 of Total 3 gives 66, not 67. Total 0
    /// yields 0 rather than dividing by zero. Current above Total reports over 100.
    /// </summary>
    public int PercentComplete => Total > 0 ? Current * 100 / Total : 0;
}
