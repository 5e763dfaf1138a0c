namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Configuration for batch processing behavior.
/// </summary>
public record EnsembleOptions(
    IReadOnlyList<string> ProviderNames,
    decimal AutoApplyThreshold = 0.85m,
    bool SkipTransfers = true,
    bool SkipSplits = true,
    bool IncludeAmazonMatching = true,
    bool ReplaceExistingCategories = false,
    CategorySetPreference CategorySet = CategorySetPreference.AiDecide,
    decimal MinimumVoteConfidence = 0.30m);
