namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// AI-generated budget suggestions for categories
/// </summary>
public record AIBudgetSuggestionDto
{
    /// <summary>
    /// Whether the suggestion was successfully generated
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Error message if suggestion failed
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Suggested budget amounts per category
    /// </summary>
    public List<AIBudgetItemSuggestionDto> Suggestions { get; init; } = new();

    /// <summary>
    /// Overall budget summary
    /// </summary>
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Suggested savings target for reaching financial goals
    /// </summary>
    public decimal SuggestedSavingsTarget { get; init; }

    /// <summary>
    /// Total suggested monthly budget
    /// </summary>
    public decimal TotalSuggestedBudget { get; init; }

    /// <summary>
    /// Opportunities for savings identified by AI
    /// </summary>
    public List<SavingsOpportunityDto> SavingsOpportunities { get; init; } = new();

    /// <summary>
    /// The total is always recomputed from the item amounts, never taken from the caller; e.g.
    /// items of 1200, 450.50 and 80 give 1730.50, and an empty list gives 0.
    /// </summary>
    public static AIBudgetSuggestionDto Successful(
        List<AIBudgetItemSuggestionDto> suggestions,
        string summary,
        decimal savingsTarget,
        List<SavingsOpportunityDto>? opportunities = null)
    {
        // A null opportunities argument becomes an empty list, so consumers can iterate it without
        // a null check.
        return new AIBudgetSuggestionDto
        {
            Success = true,
            Suggestions = suggestions,
            Summary = summary,
            SuggestedSavingsTarget = savingsTarget,
            TotalSuggestedBudget = suggestions.Sum(s => s.SuggestedAmount),
            SavingsOpportunities = opportunities ?? new List<SavingsOpportunityDto>()
        };
    }

    /// <summary>
    /// A failed result keeps the default empty suggestion and opportunity lists and zero totals, so
    /// callers should check Success before reading amounts.
    /// </summary>
    public static AIBudgetSuggestionDto Failed(string errorMessage)
    {
        return new AIBudgetSuggestionDto
        {
            Success = false,
            ErrorMessage = errorMessage
        };
    }
}

/// <summary>
/// Budget suggestion for a specific category
/// </summary>
public record AIBudgetItemSuggestionDto
{
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public decimal CurrentAverage { get; init; }
    public decimal SuggestedAmount { get; init; }
    public decimal StatisticalSuggestion { get; init; }
    public string AdjustmentReason { get; init; } = string.Empty;
    /// <summary>
    /// This three-level scale has no savings level and does not follow ExpenseTier's four tiers;
    /// the default of 2 labels an unset item "Important".
    /// </summary>
    public int PriorityLevel { get; init; } = 2; // 1=Essential, 2=Important, 3=Discretionary
    public string PriorityLabel
    {
        // Any level outside 1 to 3, including 0, reads as "Unknown".
        get => PriorityLevel switch
        {
            1 => "Essential",
            2 => "Important",
            3 => "Discretionary",
            _ => "Unknown"
        };
    }
    public decimal PotentialSavings { get; init; }
    public bool IsHighSpendingAlert { get; init; }
}
