/*
 * Handles the by-type request by asking the repository for categories of that type, with no
 * further filtering. It sorts them by full path and maps each into the same summary shape the
 * all-categories handler builds, so callers get identically ordered, identically shaped lists
 * either way.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetCategoriesByType;

public class GetCategoriesByTypeQueryHandler
    : IRequestHandler<GetCategoriesByTypeQuery, IReadOnlyList<CategorySummaryDto>>
{
    private readonly ICategoryRepository _categoryRepository;

    public GetCategoriesByTypeQueryHandler(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<CategorySummaryDto>> Handle(
        GetCategoriesByTypeQuery query,
        CancellationToken cancellationToken)
    {
        // Which categories come back, hidden ones included or not, is decided entirely by the
        // repository call.
        var categories = await _categoryRepository.GetByTypeAsync(query.Type, cancellationToken);

        // GetFullPath runs once for the sort key and again for the DTO field of each category.
        return categories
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
