using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Result from AI categorization. Contains the suggested category, confidence, and provider info.
/// </summary>
public record CategorizationSuggestionDto
{
    /// <summary>Suggested category ID (null if no confident suggestion).</summary>
    public Guid? SuggestedCategoryId { get; init; }

    /// <summary>Suggested category name (leaf level).</summary>
    public string? SuggestedCategoryName { get; init; }

    /// <summary>Full path of the suggested category.</summary>
    public string? SuggestedCategoryFullPath { get; init; }

    /// <summary>Suggested business type.</summary>
    public BusinessType SuggestedBusinessType { get; init; }

    /// <summary>Confidence score (0.0 = no confidence, 1.0 = certain).</summary>
    public decimal Confidence { get; init; }

    /// <summary>Brief explanation of why this category was suggested.</summary>
    public string? Reasoning { get; init; }

    /// <summary>Which provider generated this suggestion.</summary>
    public string ProviderName { get; init; } = string.Empty;

    /// <summary>Provider tier (local, free-cloud, paid-cloud).</summary>
    public int ProviderTier { get; init; }

    /// <summary>
    /// True if the AI suggested a new category that doesn't exist yet.
    /// The caller should create it via CreateCategoryCommand before applying.
    /// </summary>
    public bool IsNewCategorySuggestion { get; init; }

    /// <summary>
    /// Name of the parent category (from active ledger) under which the new category
    /// should be created. Null for top-level suggestions. Only relevant when
    /// <see cref="IsNewCategorySuggestion"/> is true.
    /// </summary>
    public string? SuggestedParentCategoryName { get; init; }

    /// <summary>
    /// True if the local LLM detected this transaction is a transfer between accounts
    /// rather than a category expense/income.
    /// </summary>
    public bool IsTransferSuggestion { get; init; }

    /// <summary>The target account name if this is a transfer suggestion.</summary>
    public string? TransferAccountName { get; init; }

    /// <summary>Untruncated alternative suggestions from each provider (with reasoning).</summary>
    public IReadOnlyList<AlternativeSuggestionDto>? Alternatives { get; init; }

    /// <summary>
    /// Source of the category suggestion: "pattern" for logic/variant profiles,
    /// "ClusteringEngine" for embedding-based, or null for LLM-only.
    /// </summary>
    public string? CategorySource { get; init; }

    /// <summary>
    /// Name of the specific rule (logic or variant) that produced this suggestion.
    /// Null for LLM-only suggestions or embedding-based clustering ("Similarity Match").
    /// </summary>
    public string? MatchedRuleName { get; init; }

    /// <summary>
    /// Creates an empty/no-opinion suggestion.
    /// </summary>
    public static CategorizationSuggestionDto Empty => new()
    {
        SuggestedCategoryId = null,
        SuggestedCategoryName = null,
        SuggestedCategoryFullPath = null,
        SuggestedBusinessType = BusinessType.NotApplicable,
        Confidence = 0,
        Reasoning = "No suggestion available",
        ProviderName = "None",
        ProviderTier = 0
    };

    /// <summary>Returns true if the suggestion is confident enough for auto-application.</summary>
    public bool ShouldAutoApply(decimal threshold) => SuggestedCategoryId != null && Confidence >= threshold;

    /// <summary>Returns true if confidence is too low and the user should review.</summary>
    public bool NeedsReview(decimal threshold) => Confidence < threshold;
}

/// <summary>
/// A single provider's vote in a multi-provider consensus.
/// </summary>
public record ProviderVote(
    string ProviderName,
    Guid? CategoryId,
    string? CategoryPath,
    decimal Confidence,
    string? Reasoning);
