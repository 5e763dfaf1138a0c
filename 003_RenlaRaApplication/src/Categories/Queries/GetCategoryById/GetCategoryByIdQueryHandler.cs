/*
 * Builds the detail view of one category through several repository reads in turn. It loads the
 * category, then its parent for the name, then its children for a count. Last, it reads the
 * transaction counts for all categories and picks out this one. A missing category ends the work
 * early with null, before any of the other reads.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetCategoryById;

public class GetCategoryByIdQueryHandler
    : IRequestHandler<GetCategoryByIdQuery, CategoryDto?>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ITransactionRepository _transactionRepository;

    public GetCategoryByIdQueryHandler(
        ICategoryRepository categoryRepository,
        ITransactionRepository transactionRepository)
    {
        _categoryRepository = categoryRepository;
        _transactionRepository = transactionRepository;
    }

    public async Task<CategoryDto?> Handle(
        GetCategoryByIdQuery query,
        CancellationToken cancellationToken)
    {
        // The raw Guid is wrapped in the domain id type here, and that same id is reused for the
        // children lookup and the count lookup.
        var categoryId = new CategoryId(query.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);

        // Null signals "not found" to the caller, and no further repository calls are made.
        if (category is null)
            return null;

        // Get parent name if exists
        string? parentName = null;
        if (category.ParentId is not null)
        {
            var parent = await _categoryRepository.GetByIdAsync(category.ParentId, cancellationToken);
            // If the parent id points to a category the repository cannot find, ParentName stays
            // null while ParentId is still filled in.
            parentName = parent?.Name;
        }

        // Get children to count
        var children = await _categoryRepository.GetChildrenAsync(categoryId, cancellationToken);
        // The count covers whatever the repository returns as children for this id.
        var childCount = children.Count();

        // Count the transactions filed under the category, as the category tree does
        var counts = await _transactionRepository.GetTransactionCountsByCategoryAsync(cancellationToken);

        // GetValueOrDefault gives 0 when the category has no entry in the counts map, such as a
        // category with no transactions.
        return new CategoryDto
        {
            Id = category.Id.Value,
            Name = category.Name,
            ParentId = category.ParentId?.Value,
            ParentName = parentName,
            FullPath = category.GetFullPath(),
            Type = category.Type.ToString(),
            UsageType = category.UsageType.ToString(),
            TaxCategoryId = category.TaxCategoryId?.Value,
            TaxCategoryName = null,
            DeductiblePercent = category.DeductiblePercent,
            Icon = category.Icon,
            Color = category.Color,
            IsSystem = category.IsSystem,
            IsHidden = category.IsHidden,
            DisplayOrder = category.DisplayOrder,
            ChildCount = childCount,
            TransactionCount = counts.GetValueOrDefault(categoryId),
            CreatedAt = category.CreatedAt,
            ModifiedAt = category.ModifiedAt
        };
    }
}
