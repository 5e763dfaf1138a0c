/*
 * Builds the category list for dropdowns. The handler picks categories according to the income or
 * expense flag, or takes all of them. It then drops hidden ones and labels each with its ancestor
 * path. A second full load of categories feeds BuildFullPath, so parents can be resolved even when
 * they were not among the picked categories. Results are sorted by type name, then by path.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using MediatR;

namespace RenlaRa.Application.Categories.Queries.GetCategoryLookup;

/// <summary>
/// Query to get categories formatted for dropdown lookups.
/// </summary>
public record GetCategoryLookupQuery(
    bool IncomeOnly = false,
    bool ExpenseOnly = false) : IRequest<IReadOnlyList<CategoryLookupDto>>;

/// <summary>
/// Category item for dropdown lookups.
/// </summary>
public record CategoryLookupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
}

/// <summary>
/// Handler for GetCategoryLookupQuery.
/// </summary>
public class GetCategoryLookupQueryHandler
    : IRequestHandler<GetCategoryLookupQuery, IReadOnlyList<CategoryLookupDto>>
{
    private readonly ICategoryRepository _repository;

    public GetCategoryLookupQueryHandler(ICategoryRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<CategoryLookupDto>> Handle(
        GetCategoryLookupQuery query,
        CancellationToken cancellationToken)
    {
        // When both flags are set, IncomeOnly is checked first and ExpenseOnly is ignored.
        IEnumerable<Category> categories;

        if (query.IncomeOnly)
        {
            // Income can also be posted to other-income categories in addition to actual income
            var income = await _repository.GetByTypeAsync(CategoryType.Income, cancellationToken);
            var applied = await _repository.GetByTypeAsync(CategoryType.OtherIncome, cancellationToken);
            categories = income.Concat(applied);
        }
        else if (query.ExpenseOnly)
        {
            // Expenses can also be posted to COGS and other-expense categories in addition to actual expenses
            var cogs = await _repository.GetByTypeAsync(CategoryType.CostOfGoodsSold, cancellationToken);
            var expense = await _repository.GetByTypeAsync(CategoryType.Expense, cancellationToken);
            var unbilled = await _repository.GetByTypeAsync(CategoryType.OtherExpense, cancellationToken);
            categories = cogs.Concat(expense).Concat(unbilled);
        }
        else
        {
            categories = await _repository.GetAllAsync(cancellationToken);
        }

        // load once, build a dictionary for O(1) lookups
        var allCategories = (await _repository.GetAllAsync(cancellationToken)).ToList();
        // Keyed by CategoryId so BuildFullPath can follow ParentId links; ToDictionary throws if
        // two loaded categories share an Id.
        var categoryDict = allCategories.ToDictionary(c => c.Id);

        // Only the picked categories are checked for IsHidden, so a hidden parent still lends its
        // name to a visible child's path. Name here is the full path, so within one type a parent
        // sorts just before its children, e.g. "Auto" before "Auto > Fuel".
        return categories
            .Where(c => !c.IsHidden)
            .Select(c => new CategoryLookupDto
            {
                Id = c.Id.Value,
                Name = BuildFullPath(c, categoryDict),
                Type = c.Type.ToString()
            })
            .OrderBy(c => c.Type)
            .ThenBy(c => c.Name)
            .ToList();
    }

    /// <summary>
    /// Walks from the category up through ParentId links and puts each name at the front, so the
    /// root comes first: a category "Fuel" under "Auto" yields "Auto &gt; Fuel". The walk stops at
    /// a category with no parent, or at one whose parent is not in the dictionary; in that case the
    /// path begins at the last ancestor found.
    /// </summary>
    private static string BuildFullPath(Category category, Dictionary<CategoryId, Category> categoryDict)
    {
        var parts = new List<string>();
        var current = category;
        while (current != null)
        {
            parts.Insert(0, current.Name);
            if (current.ParentId == null)
                break;

            if (!categoryDict.TryGetValue(current.ParentId, out var parent))
                break;

            current = parent;
        }

        return string.Join(" > ", parts);
    }
}
