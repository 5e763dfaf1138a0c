/*
 * Fetches root categories from the repository and, if the query names a type, keeps only those of
 * that type. It sorts them by display order, breaking ties by name, and maps each to a summary DTO
 * with the type and usage type as strings.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetRootCategories;

public class GetRootCategoriesQueryHandler
    : IRequestHandler<GetRootCategoriesQuery, IReadOnlyList<CategorySummaryDto>>
{
    private readonly ICategoryRepository _categoryRepository;

    public GetRootCategoriesQueryHandler(ICategoryRepository categoryRepository)
        => _categoryRepository = categoryRepository;

    public async Task<IReadOnlyList<CategorySummaryDto>> Handle(
        GetRootCategoriesQuery query, CancellationToken cancellationToken)
    {
        var roots = await _categoryRepository.GetRootCategoriesAsync(cancellationToken);
        // Widening to IEnumerable lets the optional type filter chain lazily onto the same
        // sequence.
        var filtered = roots.AsEnumerable();

        if (query.Type.HasValue)
            filtered = filtered.Where(c => c.Type == query.Type.Value);

        // For example, orders 2, 1, 1 with names "B" and "A" on the ones come out as A, B, then
        // the order-2 category.
        return filtered
            .OrderBy(c => c.DisplayOrder)
            .ThenBy(c => c.Name)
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
