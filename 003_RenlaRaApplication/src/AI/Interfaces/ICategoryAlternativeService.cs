using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Finds alternative categories for a suggested category.
/// </summary>
public interface ICategoryAlternativeService
{
    /// <summary>
    /// Finds up to <paramref name="maxResults"/> alternatives for the suggested category.
    /// </summary>
    Task<IReadOnlyList<AlternativeSuggestionDto>> FindAlternativesAsync(
        string suggestedCategoryName,
        Guid? suggestedCategoryId,
        CategoryType? expectedType,
        int maxResults = 5,
        CancellationToken ct = default);
}
