/*
 * Lists the direct children of a parent category as summary DTOs, ordered by DisplayOrder and then
 * by Name, so children with equal DisplayOrder come out in alphabetical order.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetChildCategories;

/// <summary>
/// Handler for GetChildCategoriesQuery.
/// </summary>
public class GetChildCategoriesQueryHandler : IRequestHandler<GetChildCategoriesQuery, IReadOnlyList<CategorySummaryDto>>
{
    private readonly ICategoryRepository _categoryRepository;

    public GetChildCategoriesQueryHandler(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<CategorySummaryDto>> Handle(GetChildCategoriesQuery query, CancellationToken cancellationToken)
    {
        // Unlike the descendants query, the parent is not looked up first, so an unknown parent id
        // raises no NotFoundException here.
        var parentCategoryId = new CategoryId(query.ParentId);
        var children = await _categoryRepository.GetChildrenAsync(parentCategoryId, cancellationToken);

        // Type and UsageType are sent as their enum names, and FullPath comes from the entity's
        // own GetFullPath.
        return children.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name)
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
