using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Providers;

/// <summary>
/// Base class for AI categorization providers.
/// Provides common functionality and utility methods.
/// </summary>
public abstract class AICategorizationProviderBase : IAICategorizationProvider
{
    protected readonly ILogger Logger;

    protected AICategorizationProviderBase(ILogger logger)
    {
        Logger = logger;
    }

    /// <inheritdoc />
    public abstract string Name { get; }

    /// <inheritdoc />
    public abstract int Tier { get; }

    /// <inheritdoc />
    public abstract bool IsEnabled { get; }

    /// <inheritdoc />
    public abstract Task<bool> IsAvailableAsync(CancellationToken ct = default);

    /// <inheritdoc />
    public abstract Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default);

    /// <summary>
    /// Default batch implementation that calls CategorizeAsync for each item.
    /// Override for providers that support true batch API calls.
    /// </summary>
    public virtual async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // Results keep input order: slot i holds the suggestion for contexts[i].
        var results = new CategorizationSuggestionDto[contexts.Count];
        for (var i = 0; i < contexts.Count; i++)
        {
            // Cancellation is checked before each item, so a cancel stops before the next call and
            // leaves no partial list.
            ct.ThrowIfCancellationRequested();
            // Items run one at a time, so batch time grows with the item count; an exception from
            // any item ends the whole batch.
            results[i] = await CategorizeAsync(contexts[i], ct);
            // Reports a one-based count; matched always equals completed here because every item
            // counts as matched, empty suggestions included. For example, after the 3rd of 10
            // items it reports (3, 10, 3).
            progress?.Report((i + 1, contexts.Count, i + 1));
        }
        return results;
    }

    /// <inheritdoc />
    public virtual bool SupportsBatchProcessing => false;

    /// <summary>
    /// Helper method to create a suggestion with the provider name and tier.
    /// </summary>
    protected CategorizationSuggestionDto CreateSuggestion(
        Guid? categoryId,
        string? categoryName,
        string? categoryPath,
        BusinessType businessType,
        decimal confidence,
        string reasoning,
        IReadOnlyList<AlternativeSuggestionDto>? alternatives = null)
    {
        // Name and Tier come from the derived provider, so every suggestion records which provider
        // made it.
        return new CategorizationSuggestionDto
        {
            SuggestedCategoryId = categoryId,
            SuggestedCategoryName = categoryName,
            SuggestedCategoryFullPath = categoryPath,
            SuggestedBusinessType = businessType,
            Confidence = confidence,
            Reasoning = reasoning,
            ProviderName = Name,
            ProviderTier = Tier,
            Alternatives = alternatives
        };
    }

    /// <summary>
    /// Helper method to create an empty suggestion when no match is found.
    /// </summary>
    protected CategorizationSuggestionDto CreateEmptySuggestion()
    {
        // The no-match result has no category, zero confidence and Personal as the business type,
        // so callers should test the category id or confidence rather than the business type.
        return new CategorizationSuggestionDto
        {
            SuggestedCategoryId = null,
            SuggestedCategoryName = null,
            SuggestedCategoryFullPath = null,
            SuggestedBusinessType = BusinessType.Personal,
            Confidence = 0,
            Reasoning = "Unable to determine category",
            ProviderName = Name,
            ProviderTier = Tier
        };
    }
}
