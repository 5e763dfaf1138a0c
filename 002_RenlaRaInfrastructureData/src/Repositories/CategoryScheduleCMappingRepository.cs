using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Tax;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for CategoryScheduleCMapping persistence using Entity Framework Core.
/// Implements ICategoryScheduleCMappingRepository from the Domain layer.
/// </summary>
public class CategoryScheduleCMappingRepository : ICategoryScheduleCMappingRepository
{
    private readonly RenlaRaDbContext _context;

    public CategoryScheduleCMappingRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Retrieves a mapping by its unique identifier.
    /// </summary>
    public async Task<CategoryScheduleCMapping?> GetByIdAsync(
        CategoryScheduleCMappingId id,
        CancellationToken ct = default)
    {
        return await _context.CategoryScheduleCMappings
            .FirstOrDefaultAsync(m => m.Id == id, ct);
    }
    
    /// <summary>
    /// Retrieves a mapping for a specific category. Returns null if not found.
    /// </summary>
    public async Task<CategoryScheduleCMapping?> GetByCategoryIdAsync(
        CategoryId categoryId,
        CancellationToken ct = default)
    {
        // FirstOrDefault takes whichever row comes first if several match, so one mapping per
        // category is assumed.
        return await _context.CategoryScheduleCMappings
            .FirstOrDefaultAsync(m => m.CategoryId == categoryId, ct);
    }
    
    /// <summary>
    /// Retrieves all category mappings.
    /// </summary>
    public async Task<IReadOnlyList<CategoryScheduleCMapping>> GetAllAsync(
        CancellationToken ct = default)
    {
        // Ordering is by the ScheduleCLine value, so the list follows the form-line order stored
        // in that column.
        return await _context.CategoryScheduleCMappings
            .OrderBy(m => m.ScheduleCLine)
            .ToListAsync(ct);
    }
    
    /// <summary>
    /// Retrieves all categories mapped to a specific Schedule C line.
    /// </summary>
    public async Task<IReadOnlyList<CategoryScheduleCMapping>> GetByScheduleCLineAsync(
        ScheduleCLine line,
        CancellationToken ct = default)
    {
        // The result has no ordering, so callers should not rely on the row sequence.
        return await _context.CategoryScheduleCMappings
            .Where(m => m.ScheduleCLine == line)
            .ToListAsync(ct);
    }
    
    /// <summary>
    /// Checks if any mapping exists for the specified category.
    /// </summary>
    public async Task<bool> ExistsForCategoryAsync(
        CategoryId categoryId,
        CancellationToken ct = default)
    {
        return await _context.CategoryScheduleCMappings
            .AnyAsync(m => m.CategoryId == categoryId, ct);
    }
    
    /// <summary>
    /// Adds a new mapping to the repository.
    /// </summary>
    public async Task AddAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default)
    {
        // The added entity stays pending until SaveChangesAsync, like the update and delete
        // methods.
        await _context.CategoryScheduleCMappings.AddAsync(mapping, ct);
        // The EF Core DbContext will track the entity but not save it until SaveChangesAsync is called.
    }
    
    /// <summary>
    /// Updates an existing mapping in the repository.
    /// </summary>
    public Task UpdateAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default)
    {
        // Update marks the whole entity and any reachable graph as modified, so every column is
        // written on save, not just the changed ones.
        _context.CategoryScheduleCMappings.Update(mapping);
        // Only change tracking happens here, so there is nothing to await; the token goes unused.
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Deletes a mapping from the repository.
    /// </summary>
    public Task DeleteAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default)
    {
        _context.CategoryScheduleCMappings.Remove(mapping);
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Deletes the mapping for a specific category by CategoryId.
    /// Used during category deletion cascade operations.
    /// </summary>
    public async Task DeleteByCategoryIdAsync(
        CategoryId categoryId,
        CancellationToken ct = default)
    {
        // A category with no mapping is a no-op, so a category deletion cascade can call this
        // without checking first.
        var mapping = await GetByCategoryIdAsync(categoryId, ct);
        if (mapping != null)
        {
            _context.CategoryScheduleCMappings.Remove(mapping);
        }
    }
    
    /// <summary>
    /// Deletes all category mappings from the repository.
    /// </summary>
    public async Task DeleteAllAsync(CancellationToken ct = default)
    {
        // Loads every mapping into the context so each can be marked for removal; nothing is
        // deleted until SaveChangesAsync, and an empty table leaves nothing marked.
        var mappings = await _context.CategoryScheduleCMappings.ToListAsync(ct);
        _context.CategoryScheduleCMappings.RemoveRange(mappings);
    }
}
