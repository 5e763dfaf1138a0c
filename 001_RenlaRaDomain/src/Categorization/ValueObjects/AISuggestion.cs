using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization.ValueObjects;

using RenlaRa.Domain.Chat;

/// <summary>
/// Value object representing an AI-generated categorization suggestion.
/// Immutable record containing the suggested category, confidence, reasoning, and metadata.
/// </summary>
public sealed record AISuggestion : ValueObject
{
    /// <summary>
    /// The suggested category ID. Null if AI couldn't determine a category.
    /// </summary>
    public CategoryId? CategoryId { get; }

    /// <summary>
    /// The full path of the suggested category (e.g., "Food &gt; Dining").
    /// </summary>
    public string? CategoryPath { get; }

    /// <summary>
    /// The confidence score from 0.0 to 1.0.
    /// </summary>
    public decimal Confidence { get; }

    /// <summary>
    /// AI-generated explanation for why this category was suggested.
    /// </summary>
    public string? Reasoning { get; }

    /// <summary>
    /// The AI provider that generated this suggestion.
    /// </summary>
    public AIProvider Provider { get; }

    /// <summary>
    /// How long the AI request took.
    /// </summary>
    public TimeSpan ResponseTime { get; }

    /// <summary>
    /// Private so suggestions exist only as a category with a path and ranged confidence, or as no
    /// suggestion with zero confidence.
    /// </summary>
    private AISuggestion(
        CategoryId? categoryId,
        string? categoryPath,
        decimal confidence,
        AIProvider provider,
        TimeSpan responseTime,
        string? reasoning)
    {
        CategoryId = categoryId;
        CategoryPath = categoryPath;
        Confidence = confidence;
        Provider = provider;
        ResponseTime = responseTime;
        Reasoning = reasoning;
    }

    /// <summary>
    /// Creates an AI suggestion with a category.
    /// </summary>
    public static AISuggestion Create(
        CategoryId categoryId,
        string categoryPath,
        decimal confidence,
        AIProvider provider,
        TimeSpan responseTime,
        string? reasoning = null)
    {
        Guard.NotNull(categoryId, nameof(categoryId));
        Guard.NotNullOrWhiteSpace(categoryPath, nameof(categoryPath));

        // Same 0 to 1 bounds as AIConfidenceScore.Create, both ends inclusive.
        if (confidence < 0m || confidence > 1m)
            throw new ArgumentOutOfRangeException(nameof(confidence), confidence, "Confidence must be between 0 and 1.");

        return new AISuggestion(categoryId, categoryPath, confidence, provider, responseTime, reasoning);
    }

    /// <summary>
    /// Creates an AI suggestion indicating no category could be determined.
    /// </summary>
    public static AISuggestion NoSuggestion(
        AIProvider provider,
        TimeSpan responseTime,
        string? reason = null)
    {
        // Zero confidence with no category keeps this in the Low level and out of auto-apply.
        return new AISuggestion(
            categoryId: null,
            categoryPath: null,
            confidence: 0m,
            provider: provider,
            responseTime: responseTime,
            reasoning: reason);
    }

    /// <summary>
    /// True if this suggestion has high confidence (>= 85%).
    /// High confidence suggestions can be auto-applied (Tier 3).
    /// </summary>
    public bool IsHighConfidence => Confidence >= 0.85m;

    /// <summary>
    /// True if this suggestion has medium confidence (50-84%).
    /// Medium confidence suggestions require user review.
    /// </summary>
    public bool IsMediumConfidence => Confidence >= 0.5m && Confidence < 0.85m;

    /// <summary>
    /// True if this suggestion has low confidence (&lt; 50%).
    /// Low confidence suggestions should not be auto-applied.
    /// </summary>
    public bool IsLowConfidence => Confidence < 0.5m;

    /// <summary>
    /// True if this suggestion can be auto-applied according to the 3-tier strategy.
    /// </summary>
    public bool ShouldAutoApply => HasSuggestion && IsHighConfidence;

    /// <summary>
    /// True if the AI provided a category suggestion.
    /// </summary>
    public bool HasSuggestion => CategoryId is not null;

    /// <summary>
    /// Returns the confidence level as a descriptive enum.
    /// </summary>
    public ConfidenceLevel ConfidenceLevel => Confidence switch
    {
        >= 0.85m => ConfidenceLevel.High,
        >= 0.5m => ConfidenceLevel.Medium,
        _ => ConfidenceLevel.Low
    };
}
