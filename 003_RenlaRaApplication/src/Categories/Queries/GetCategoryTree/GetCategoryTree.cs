/*
 * Builds the category tree with rolled-up amounts. The handler loads the category hierarchy,
 * optionally keeps one type, indexes children by parent id, and fetches per-category amount
 * aggregates as of today plus transaction counts. BuildTreeItem then recurses from each root,
 * building children first so each node's period totals include its whole subtree. Siblings at
 * every level are ordered by DisplayOrder, then Name.
 */
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using MediatR;

namespace RenlaRa.Application.Categories.Queries.GetCategoryTree;

/// <summary>
/// Query to get the category tree.
/// </summary>
public record GetCategoryTreeQuery(
    bool IncludeHidden = false,
    CategoryType? Type = null) : IQuery<IReadOnlyList<CategoryTreeItemDto>>;

/// <summary>
/// Handler for GetCategoryTreeQuery.
/// </summary>
public class GetCategoryTreeQueryHandler
    : IRequestHandler<GetCategoryTreeQuery, IReadOnlyList<CategoryTreeItemDto>>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ITransactionRepository _transactionRepository;

    public GetCategoryTreeQueryHandler(
        ICategoryRepository categoryRepository,
        ITransactionRepository transactionRepository)
    {
        _categoryRepository = categoryRepository;
        _transactionRepository = transactionRepository;
    }

    public async Task<IReadOnlyList<CategoryTreeItemDto>> Handle(
        GetCategoryTreeQuery query,
        CancellationToken cancellationToken)
    {
        // IncludeHidden is passed to the repository, so hidden categories are left out there
        // rather than in this handler.
        var allCategories = await _categoryRepository.GetHierarchyAsync(query.IncludeHidden, cancellationToken);

        var filteredCategories = allCategories.AsEnumerable();
        if (query.Type.HasValue)
        {
            // The type filter runs before the tree is built, so a category whose parent has a
            // different type is never reached: it is not a root, and its parent is absent.
            filteredCategories = filteredCategories.Where(c => c.Type == query.Type.Value);
        }

        var categoryList = filteredCategories.ToList();

        // Root categories are removed before grouping, which is why the non-null assertion on the
        // key holds.
        var childrenByParent = categoryList
            .Where(c => c.ParentId is not null)
            .GroupBy(c => c.ParentId)
            .ToDictionary(g => g.Key!, g => g.ToList());

        // Aggregate transaction amounts per category, keyed on the category.
        var today = DateOnly.FromDateTime(DateTime.Today);
        // The aggregates are requested relative to today's date.
        var aggregates = await _transactionRepository
            .GetCategoryAmountAggregatesAsync(today, cancellationToken);
        // The count is every transaction filed under the category, the ones a merge moves.
        var counts = await _transactionRepository.GetTransactionCountsByCategoryAsync(cancellationToken);

        // Only categories with no ParentId become roots, and each starts at depth 0.
        return categoryList
            .Where(c => c.ParentId is null)
            .OrderBy(c => c.DisplayOrder)
            .ThenBy(c => c.Name)
            .Select(c => BuildTreeItem(c, childrenByParent, aggregates, counts, 0))
            .ToList();
    }

    /// <summary>
    /// Recursive: each child is built at depth + 1 before its parent's DTO. By the time a parent
    /// sums its children's values, those values already include the grandchildren.
    /// </summary>
    private static CategoryTreeItemDto BuildTreeItem(
        Category category,
        Dictionary<CategoryId, List<Category>> childrenByParent,
        IReadOnlyDictionary<CategoryId, CategoryAmountAggregate> aggregates,
        IReadOnlyDictionary<CategoryId, int> counts,
        int depth)
    {
        var children = childrenByParent.TryGetValue(category.Id, out var childList)
            ? childList.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name)
                .Select(c => BuildTreeItem(c, childrenByParent, aggregates, counts, depth + 1))
                .ToList()
            : new List<CategoryTreeItemDto>();

        // A category with no aggregate entry contributes CategoryAmountAggregate.Empty, and one
        // with no count gets 0 from GetValueOrDefault. TransactionCount is the node's own count
        // and is not summed from its children. Example: a parent with its own AllTime of 100 and
        // two children whose subtree totals are 40 and 60 reports an AllTime of 200.
        var ownAggregate = aggregates.TryGetValue(category.Id, out var agg)
            ? agg
            : CategoryAmountAggregate.Empty;

        // Roll the children's own (already rolled up) amounts into this node so
        // a parent shows its complete subtree total, not just its direct hits.
        return new CategoryTreeItemDto
        {
            Id = category.Id.Value,
            Name = category.Name,
            FullPath = category.GetFullPath(),
            Type = category.Type.ToString(),
            UsageType = category.UsageType.ToString(),
            Icon = category.Icon,
            Color = category.Color,
            IsSystem = category.IsSystem,
            IsHidden = category.IsHidden,
            TaxCategoryId = category.TaxCategoryId?.Value,
            DeductiblePercent = category.DeductiblePercent,
            Depth = depth,
            HasChildren = children.Count > 0,
            TransactionCount = counts.GetValueOrDefault(category.Id),
            AllTime = ownAggregate.AllTime + children.Sum(c => c.AllTime),
            YearToDate = ownAggregate.YearToDate + children.Sum(c => c.YearToDate),
            ThisMonth = ownAggregate.ThisMonth + children.Sum(c => c.ThisMonth),
            LastMonth = ownAggregate.LastMonth + children.Sum(c => c.LastMonth),
            ThisQuarter = ownAggregate.ThisQuarter + children.Sum(c => c.ThisQuarter),
            LastQuarter = ownAggregate.LastQuarter + children.Sum(c => c.LastQuarter),
            Last30Days = ownAggregate.Last30Days + children.Sum(c => c.Last30Days),
            Last60Days = ownAggregate.Last60Days + children.Sum(c => c.Last60Days),
            Last90Days = ownAggregate.Last90Days + children.Sum(c => c.Last90Days),
            Children = children,
        };
    }
}
