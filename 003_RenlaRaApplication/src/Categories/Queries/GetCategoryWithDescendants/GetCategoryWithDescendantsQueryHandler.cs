/*
 * Turns a category id into a flat list of that category's own id followed by every id the
 * repository returns as a descendant, so a caller can treat a category and its subtree as one set.
 * A missing category raises NotFoundException before the descendant lookup runs.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetCategoryWithDescendants;

/// <summary>
/// Handler for GetCategoryWithDescendantsQuery.
/// </summary>
public class GetCategoryWithDescendantsQueryHandler : IRequestHandler<GetCategoryWithDescendantsQuery, IReadOnlyList<Guid>>
{
    private readonly ICategoryRepository _categoryRepository;

    public GetCategoryWithDescendantsQueryHandler(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<Guid>> Handle(GetCategoryWithDescendantsQuery query, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(query.Id);

        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        if (category is null)
        {
            throw new NotFoundException(nameof(Category), query.Id);
        }

        // The requested id goes first, so once the category exists the list is never empty, even
        // when it has no descendants.
        var result = new List<Guid> { category.Id.Value };

        var descendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
        foreach (var descendant in descendants)
        {
            result.Add(descendant.Id.Value);
        }

        return result;
    }
}
