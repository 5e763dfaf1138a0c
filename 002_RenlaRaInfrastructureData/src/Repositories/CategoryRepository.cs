/*
 * Reads categories and stages their changes; the categories form a tree through ParentId. Simple
 * queries filter in SQL and sort by display order and then name. Path lookup, descendant search
 * and the full hierarchy instead load the categories into memory and walk the tree there. Name
 * checks lower both sides, so they ignore case.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Categories over the context; the hierarchy is the ParentId chain within one table.
/// </summary>
public class CategoryRepository : ICategoryRepository
{
    private readonly RenlaRaDbContext _context;

    public CategoryRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Category?> GetByIdAsync(CategoryId id, CancellationToken ct = default)
        => await _context.Categories.FirstOrDefaultAsync(c => c.Id == id, ct);

    public async Task<IEnumerable<Category>> GetAllAsync(CancellationToken ct = default)
        => await Ordered(_context.Categories).ToListAsync(ct);

    public async Task AddAsync(Category entity, CancellationToken ct = default)
        => await _context.Categories.AddAsync(entity, ct);

    public Task UpdateAsync(Category entity, CancellationToken ct = default)
    {
        // Only a detached category is attached with Update; a tracked one already carries its
        // changes.
        if (_context.Entry(entity).State == EntityState.Detached)
            _context.Categories.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Category entity, CancellationToken ct = default)
    {
        _context.Categories.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(CategoryId id, CancellationToken ct = default)
        => await _context.Categories.AnyAsync(c => c.Id == id, ct);

    /// <summary>
    /// Roots are the rows with no parent.
    /// </summary>
    public async Task<IEnumerable<Category>> GetRootCategoriesAsync(CancellationToken ct = default)
        => await Ordered(_context.Categories.Where(c => c.ParentId == null)).ToListAsync(ct);

    public async Task<IEnumerable<Category>> GetChildrenAsync(CategoryId parentId, CancellationToken ct = default)
        => await Ordered(_context.Categories.Where(c => c.ParentId == parentId)).ToListAsync(ct);

    public async Task<IEnumerable<Category>> GetByTypeAsync(CategoryType type, CancellationToken ct = default)
        => await Ordered(_context.Categories.Where(c => c.Type == type)).ToListAsync(ct);

    /// <summary>
    /// Walks a "Parent:Child" path from the root, matching each segment by name without regard to
    /// case; null when any segment is missing.
    /// </summary>
    public async Task<Category?> GetByPathAsync(string path, CancellationToken ct = default)
    {
        // Empty and whitespace segments are dropped, so "Food: :Dining " resolves the same as
        // "Food:Dining".
        var segments = path.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // A path that is empty or only colons gives null rather than a root.
        if (segments.Length == 0)
            return null;

        // One query loads every category, and the walk then runs in memory, one segment per level.
        var all = await _context.Categories.ToListAsync(ct);
        Category? current = null;
        foreach (var segment in segments)
        {
            // For the first segment parentId is null, so that match must be a root.
            var parentId = current?.Id;
            // If siblings share a name apart from case, the first in load order is taken.
            current = all.FirstOrDefault(c =>
                c.ParentId == parentId && string.Equals(c.Name, segment, StringComparison.OrdinalIgnoreCase));
            if (current is null)
                return null;
        }
        return current;
    }

    public async Task<IEnumerable<Category>> GetWithTaxMappingAsync(CancellationToken ct = default)
        => await Ordered(_context.Categories.Where(c => c.TaxCategoryId != null)).ToListAsync(ct);

    /// <summary>
    /// True when a transaction or a split is filed under the category.
    /// </summary>
    public async Task<bool> HasTransactionsAsync(CategoryId categoryId, CancellationToken ct = default)
        => await _context.Transactions.AnyAsync(t => t.CategoryId == categoryId, ct)
           || await _context.TransactionSplits.AnyAsync(s => s.CategoryId == categoryId, ct);

    /// <summary>
    /// With Food holding Dining, the name "dining" under Food is a clash. Passing excludeCategoryId
    /// lets a category being renamed skip itself.
    /// </summary>
    public async Task<bool> ExistsSiblingWithNameAsync(CategoryId parentId, string name, CategoryId? excludeCategoryId = null, CancellationToken ct = default)
    {
        var query = _context.Categories.Where(c => c.ParentId == parentId && c.Name.ToLower() == name.ToLower());
        if (excludeCategoryId is not null)
            query = query.Where(c => c.Id != excludeCategoryId);
        return await query.AnyAsync(ct);
    }

    /// <summary>
    /// Every category below the given one, at any depth, children before their own children.
    /// </summary>
    public async Task<IEnumerable<Category>> GetDescendantsAsync(CategoryId categoryId, CancellationToken ct = default)
    {
        // Loads all categories once and searches breadth-first in memory.
        var all = await _context.Categories.ToListAsync(ct);
        var result = new List<Category>();
        // The queue starts with the given id, so that category itself is never added to the
        // result.
        var pending = new Queue<CategoryId>([categoryId]);
        while (pending.Count > 0)
        {
            var parentId = pending.Dequeue();
            // Each level comes out in display order and then name, before any deeper level. If A
            // holds B and C, and B holds D, the result is B, C, D.
            foreach (var child in all.Where(c => c.ParentId == parentId).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name))
            {
                result.Add(child);
                pending.Enqueue(child.Id);
            }
        }
        return result;
    }

    /// <summary>
    /// All categories, each root followed by its descendants; hidden ones only on request.
    /// </summary>
    public async Task<IEnumerable<Category>> GetHierarchyAsync(bool includeHidden = false, CancellationToken ct = default)
    {
        // Hidden categories are filtered in SQL before the walk, so their children drop out too,
        // even visible ones, because a hidden parent is never reached.
        var query = _context.Categories.AsQueryable();
        if (!includeHidden)
            query = query.Where(c => !c.IsHidden);
        var all = await query.ToListAsync(ct);

        // Parents come before their children, so each child's full path is built from its parent's.
        var result = new List<Category>();
        // Depth-first: a category is added, then its whole subtree, before its next sibling.
        void AddWithChildren(CategoryId? parentId, string parentPath)
        {
            foreach (var c in all.Where(c => c.ParentId == parentId).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name))
            {
                // Roots are given the empty string as their parent path.
                c.ComputeFullPath(parentPath);
                result.Add(c);
                AddWithChildren(c.Id, c.GetFullPath());
            }
        }
        // A category whose parent is not in the loaded set is never reached, so it does not
        // appear.
        AddWithChildren(null, string.Empty);
        return result;
    }

    /// <summary>
    /// Case-insensitive across the whole tree; with two same-named categories under different
    /// parents, whichever row the database returns first is used.
    /// </summary>
    public async Task<Category?> GetByNameAsync(string name, CancellationToken ct = default)
        => await _context.Categories.FirstOrDefaultAsync(c => c.Name.ToLower() == name.ToLower(), ct);

    /// <summary>
    /// Every category that has a parent, at any depth.
    /// </summary>
    public async Task<IEnumerable<Category>> GetAllSubcategoriesAsync(CancellationToken ct = default)
        => await Ordered(_context.Categories.Where(c => c.ParentId != null)).ToListAsync(ct);

    /// <summary>
    /// The shared sort; categories with equal DisplayOrder fall back to name order.
    /// </summary>
    private static IQueryable<Category> Ordered(IQueryable<Category> query)
        => query.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name);
}
