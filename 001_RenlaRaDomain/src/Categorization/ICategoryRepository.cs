/*
 * Declares category queries on top of the generic members inherited from IRepository: walking the
 * category tree (roots, children, descendants, full hierarchy), lookups by type, path or name, and
 * checks meant to run before a category is changed or removed.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;



public interface ICategoryRepository : IRepository<Category, CategoryId>
{
    Task<IEnumerable<Category>> GetRootCategoriesAsync(CancellationToken ct = default);
    Task<IEnumerable<Category>> GetChildrenAsync(CategoryId parentId, CancellationToken ct = default);
    Task<IEnumerable<Category>> GetByTypeAsync(CategoryType type, CancellationToken ct = default);
    Task<Category?> GetByPathAsync(string path, CancellationToken ct = default);
    Task<IEnumerable<Category>> GetWithTaxMappingAsync(CancellationToken ct = default);
    Task<bool> HasTransactionsAsync(CategoryId categoryId, CancellationToken ct = default);
    /// <summary>
    /// excludeCategoryId is optional and defaults to null, so a caller that passes nothing gets the
    /// sibling-name check with no exclusion.
    /// </summary>
    Task<bool> ExistsSiblingWithNameAsync(CategoryId parentId, string name, CategoryId? excludeCategoryId = null, CancellationToken ct = default);
    Task<IEnumerable<Category>> GetDescendantsAsync(CategoryId categoryId, CancellationToken ct = default);
    Task<IEnumerable<Category>> GetHierarchyAsync(bool includeHidden = false, CancellationToken ct = default);
    Task<Category?> GetByNameAsync(string name, CancellationToken ct = default);
    Task<IEnumerable<Category>> GetAllSubcategoriesAsync(CancellationToken ct = default);
}
