using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.SearchCategories;

/// <summary>
/// Query to search categories by name with autocomplete behavior.
/// </summary>
public record SearchCategoriesQuery(
    string SearchTerm,
    int Limit = 20)
    : IQuery<IReadOnlyList<CategorySummaryDto>>;

/// <summary>
/// Handler for SearchCategoriesQuery.
/// </summary>
public class SearchCategoriesQueryHandler : IRequestHandler<SearchCategoriesQuery, IReadOnlyList<CategorySummaryDto>>
{
    private readonly ICategoryRepository _categoryRepository;

    public SearchCategoriesQueryHandler(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<CategorySummaryDto>> Handle(
        SearchCategoriesQuery query,
        CancellationToken cancellationToken)
    {
        // An empty or whitespace term returns no results rather than matching every category,
        // since every string contains "".
        if (string.IsNullOrWhiteSpace(query.SearchTerm))
            return Array.Empty<CategorySummaryDto>();

        // The term is trimmed but a non-positive Limit is passed straight to Take, which then
        // returns nothing.
        var searchTerm = query.SearchTerm.Trim();
        // Every category is loaded and scored in memory, so cost grows with the whole hierarchy,
        // not with Limit.
        var categories = await _categoryRepository.GetHierarchyAsync(false, cancellationToken);

        // Score and filter categories
        var results = categories
            .Select(c => new { Category = c, FullPath = c.GetFullPath(), Relevance = CalculateRelevance(c.Name, c.GetFullPath(), searchTerm) })
            .Where(x => x.Relevance > 0)
            .OrderByDescending(x => x.Relevance)
            .ThenBy(x => x.FullPath)
            .Take(query.Limit)
            .Select(x => new CategorySummaryDto
            {
                Id = x.Category.Id.Value,
                Name = x.Category.Name,
                FullPath = x.FullPath,
                Type = x.Category.Type.ToString(),
                UsageType = x.Category.UsageType.ToString(),
                Icon = x.Category.Icon,
                Color = x.Category.Color
            })
            .ToList();

        return results;
    }

    /// <summary>
    /// Calculate relevance score for a category match.
    /// </summary>
    /// <remarks>
    /// All comparisons are case-insensitive. Ordering: exact match &gt; name
    /// starts with &gt; full path starts with &gt; name contains &gt; full path
    /// contains. Within each tier the caller sorts by full path.
    /// </remarks>
    private static int CalculateRelevance(string name, string fullPath, string searchTerm)
    {
        const StringComparison ignoreCase = StringComparison.OrdinalIgnoreCase;

        // Tiers are checked highest first, so each category gets only its best score; a name equal
        // to the term never scores 80.
        if (name.Equals(searchTerm, ignoreCase)) return 100;
        if (name.StartsWith(searchTerm, ignoreCase)) return 80;
        // Path-prefix ranks above name-contains so typing a parent name lists its subtree first.
        if (fullPath.StartsWith(searchTerm, ignoreCase)) return 60;
        if (name.Contains(searchTerm, ignoreCase)) return 40;
        if (fullPath.Contains(searchTerm, ignoreCase)) return 20;
        return 0;
    }
}
