/*
 * Handles the all-categories request by loading the category hierarchy and applying the type
 * filters from the query. It then orders the categories by full path and projects each into a flat
 * summary. The ordering and projection match the by-type handler, so both lists come out sorted
 * and shaped the same way.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetAllCategories;

public class GetAllCategoriesQueryHandler
    : IRequestHandler<GetAllCategoriesQuery, IReadOnlyList<CategorySummaryDto>>
{
    private readonly ICategoryRepository _categoryRepository;

    public GetAllCategoriesQueryHandler(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<CategorySummaryDto>> Handle(
        GetAllCategoriesQuery query,
        CancellationToken cancellationToken)
    {
        // IncludeHidden is passed straight to the repository, so hidden categories are only left
        // out at load time and never filtered here.
        var categories = await _categoryRepository.GetHierarchyAsync(query.IncludeHidden, cancellationToken);

        var filtered = categories.AsEnumerable();

        // Each filter only runs when its value is set, and both can apply together: Type = Expense
        // with UsageType null keeps every expense category, whatever its usage type.
        if (query.Type.HasValue)
            filtered = filtered.Where(c => c.Type == query.Type.Value);

        if (query.UsageType.HasValue)
            filtered = filtered.Where(c => c.UsageType == query.UsageType.Value);

        // The sort uses the full path rather than the name, so each parent comes just before its
        // children; enum values become their member names through ToString.
        return filtered
            .OrderBy(c => c.GetFullPath())
            .Select(c => new CategorySummaryDto
            {
                Id = c.Id.Value,
                Name = c.Name,
                FullPath = c.GetFullPath(),
                Type = c.Type.ToString(),
                UsageType = c.UsageType.ToString(),
                Icon = c.Icon,
                Color = c.Color
            })
            .ToList();
    }
}
