namespace RenlaRa.Application.Transactions.DTOs;

/// <summary>
/// Represents an AI-powered category suggestion for a transaction.
/// </summary>
public record AISuggestionDto
{
    /// <summary>The suggested category ID, if matching an existing category.</summary>
    public Guid? SuggestedCategoryId { get; init; }

    /// <summary>The suggested category name.</summary>
    public string SuggestedCategoryName { get; init; }

    /// <summary>The full path of the suggested category in the hierarchy.</summary>
    public string SuggestedCategoryFullPath { get; init; }

    /// <summary>The suggested business type.</summary>
    public string SuggestedBusinessType { get; init; }

    /// <summary>The confidence score (0.0-1.0).</summary>
    public decimal Confidence { get; init; }

    /// <summary>The reasoning behind the suggestion.</summary>
    public string Reasoning { get; init; }

    /// <summary>The AI provider that generated this suggestion.</summary>
    public string ProviderName { get; init; }
}
