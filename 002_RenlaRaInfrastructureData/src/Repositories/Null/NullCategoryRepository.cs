/*
 * Answers every ICategoryRepository call without touching any storage: each method hands back an
 * already completed task carrying null, an empty sequence or false, and each write is dropped. No
 * state is kept between calls, so a category passed to AddAsync is never seen by a later read. The
 * cancellation token is never checked, so even an already cancelled token still gets a completed
 * result.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullCategoryRepository : ICategoryRepository
{
    /// <summary>
    /// Yields null instead of throwing for any id, so callers must treat the result as a missing
    /// category.
    /// </summary>
    public Task<Category> GetByIdAsync(CategoryId id, CancellationToken ct = default) => Task.FromResult<Category>(null);
    public Task<IEnumerable<Category>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    /// <summary>
    /// Add, update and delete finish at once and discard the entity, so GetByIdAsync for that id
    /// still yields null afterwards.
    /// </summary>
    public Task AddAsync(Category entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(Category entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(Category entity, CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// False for every id, which matches GetByIdAsync yielding null.
    /// </summary>
    public Task<bool> ExistsAsync(CategoryId id, CancellationToken ct = default) => Task.FromResult(false);

    /// <summary>
    /// The hierarchy queries return an empty sequence, so a tree built from roots, children or
    /// descendants has no nodes.
    /// </summary>
    public Task<IEnumerable<Category>> GetRootCategoriesAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    public Task<IEnumerable<Category>> GetChildrenAsync(CategoryId parentId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    public Task<IEnumerable<Category>> GetByTypeAsync(CategoryType type, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    /// <summary>
    /// Lookups by path or by name yield null for any string, null and empty strings included.
    /// </summary>
    public Task<Category> GetByPathAsync(string path, CancellationToken ct = default) => Task.FromResult<Category>(null);
    public Task<IEnumerable<Category>> GetWithTaxMappingAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    public Task<bool> HasTransactionsAsync(CategoryId categoryId, CancellationToken ct = default) => Task.FromResult(false);
    /// <summary>
    /// Reporting that no sibling exists means any sibling-name uniqueness check passes, whatever
    /// the parent, name or excluded id.
    /// </summary>
    public Task<bool> ExistsSiblingWithNameAsync(CategoryId parentId, string name, CategoryId? excludeCategoryId = null, CancellationToken ct = default) => Task.FromResult(false);
    public Task<IEnumerable<Category>> GetDescendantsAsync(CategoryId categoryId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
    public Task<IEnumerable<Category>> GetHierarchyAsync(bool includeHidden = false, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());

    public Task<Category> GetByNameAsync(string name, CancellationToken ct = default) => Task.FromResult<Category>(null);
    public Task<IEnumerable<Category>> GetAllSubcategoriesAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Category>());
}
