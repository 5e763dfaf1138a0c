/*
 * Finds fallback categories for a suggestion by loading every category from the repository and
 * filtering them. Hidden categories are dropped, along with the suggested category itself and,
 * when a type is given, any category of another type. Each remaining name is scored against the
 * suggestion with CategoryResolutionService.ComputeSimilarity. Scores above 0.1 are kept, sorted
 * highest first, cut to maxResults and returned as DTOs whose Confidence is that score. A blank
 * name, an empty repository or any exception all yield an empty list.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;

using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Service for finding alternative categorization suggestions when the primary fails guardrail validation.
/// Uses fuzzy matching against the user's actual categories.
/// </summary>
public class CategoryAlternativeService : Interfaces.ICategoryAlternativeService
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<CategoryAlternativeService> _logger;

    public CategoryAlternativeService(
        ICategoryRepository categoryRepository,
        ILogger<CategoryAlternativeService> logger)
    {
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <summary>
    /// Finds alternative categories when the primary suggestion fails validation.
    /// Ranks by fuzzy similarity to the suggested name, filtered by type.
    /// </summary>
    public async Task<IReadOnlyList<AlternativeSuggestionDto>> FindAlternativesAsync(
        string suggestedCategoryName,
        Guid? suggestedCategoryId,
        CategoryType? expectedType,
        int maxResults = 5,
        CancellationToken ct = default)
    {
        // A blank or whitespace-only name returns an empty list before the repository is queried.
        if (string.IsNullOrWhiteSpace(suggestedCategoryName))
            return Array.Empty<AlternativeSuggestionDto>();

        try
        {
            // The categories are loaded into a list once, so the empty check and the ranking run
            // over the same data.
            var allCategories = (await _categoryRepository.GetAllAsync(ct)).ToList();
            
            if (allCategories.Count == 0)
                return Array.Empty<AlternativeSuggestionDto>();

            // The name is trimmed so that surrounding spaces do not lower the similarity scores.
            var trimmedName = suggestedCategoryName.Trim();
            
            // A null suggestedCategoryId or expectedType turns its filter off. For example, with
            // maxResults 5 and seven categories scoring above 0.1, only the five highest are
            // returned, and a score of exactly 0.1 is excluded.
            var alternatives = allCategories
                .Where(c => !c.IsHidden)
                .Where(c => !suggestedCategoryId.HasValue || c.Id.Value != suggestedCategoryId.Value)
                .Where(c => !expectedType.HasValue || c.Type == expectedType.Value)
                .Select(c => new {
                    Category = c,
                    Similarity = CategoryResolutionService.ComputeSimilarity(c.Name, trimmedName)
                })
                .Where(x => x.Similarity > 0.1m)
                .OrderByDescending(x => x.Similarity)
                .Take(maxResults)
                .Select(x => new AlternativeSuggestionDto
                {
                    CategoryId = x.Category.Id.Value,
                    CategoryName = x.Category.Name,
                    CategoryFullPath = x.Category.GetFullPath(),
                    BusinessType = MapUsageTypeToBusinessType(x.Category.UsageType),
                    Confidence = x.Similarity
                })
                .ToList();

            _logger.LogDebug(
                "Found {Count} alternatives for '{SuggestedName}' (type filter: {TypeFilter})",
                alternatives.Count, trimmedName, expectedType?.ToString() ?? "none");

            return alternatives;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error finding alternatives for '{SuggestedName}'", suggestedCategoryName);
            return Array.Empty<AlternativeSuggestionDto>();
        }
    }

    /// <summary>
    /// Any usage type other than Personal or Business falls back to Personal.
    /// </summary>
    private static BusinessType MapUsageTypeToBusinessType(CategoryUsageType usageType)
    {
        return usageType switch
        {
            CategoryUsageType.Personal => BusinessType.Personal,
            CategoryUsageType.Business => BusinessType.Business,
            _ => BusinessType.Personal
        };
    }
}
