using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Implementation of ITagRepository using Entity Framework Core.
/// Provides CRUD operations for Tag aggregate with unique name validation.
/// </summary>
public class TagRepository : ITagRepository
{
    private readonly RenlaRaDbContext _context;

    /// <summary>
    /// Creates a new instance of TagRepository.
    /// </summary>
    /// <param name="context">The database context for data access.</param>
    public TagRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Gets a Tag by its unique identifier.
    /// </summary>
    public async Task<Tag?> GetByIdAsync(TagId id, CancellationToken ct = default)
    {
        return await _context.Tags
            .FirstOrDefaultAsync(t => t.Id == id, ct);
    }

    /// <summary>
    /// Gets all Tags in the system, ordered by name.
    /// </summary>
    public async Task<IEnumerable<Tag>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.Tags
            .OrderBy(t => t.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Adds a new Tag to the database.
    /// </summary>
    public async Task AddAsync(Tag entity, CancellationToken ct = default)
    {
        // This only tracks the new tag; the insert happens when the shared context is saved.
        await _context.Tags.AddAsync(entity, ct);
    }

    /// <summary>
    /// Updates an existing Tag in the database.
    /// </summary>
    public Task UpdateAsync(Tag entity, CancellationToken ct = default)
    {
        // This only marks the entity as modified; nothing is written until the context saves,
        // which this repository never does.
        _context.Tags.Update(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes a Tag from the database.
    /// </summary>
    public Task DeleteAsync(Tag entity, CancellationToken ct = default)
    {
        _context.Tags.Remove(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if a Tag with the specified ID exists.
    /// </summary>
    public async Task<bool> ExistsAsync(TagId id, CancellationToken ct = default)
    {
        return await _context.Tags
            .AnyAsync(t => t.Id == id, ct);
    }

    /// <inheritdoc />
    public async Task<Tag?> GetByNameAsync(string name, CancellationToken ct = default)
    {
        // The caller's input is trimmed, but the stored name is not, so the lookup only matches
        // stored names that carry no surrounding whitespace.
        var trimmedName = name.Trim();

        // Both sides are lowercased so the match ignores case; EF Core translates the ToLower
        // calls into the query, so the comparison runs in the database rather than in memory.
        return await _context.Tags
            .FirstOrDefaultAsync(t => t.Name.ToLower() == trimmedName.ToLower(), ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Tag>> SearchAsync(string searchTerm, CancellationToken ct = default)
    {
        var trimmedTerm = searchTerm.Trim();

        // An empty or whitespace-only term trims to empty, and since every name contains the empty
        // string, all tags are returned.
        return await _context.Tags
            .Where(t => t.Name.ToLower().Contains(trimmedTerm.ToLower()))
            .OrderBy(t => t.Name)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<Tag>> GetVisibleAsync(CancellationToken ct = default)
    {
        return await _context.Tags
            .Where(t => !t.IsHidden)
            .OrderBy(t => t.Name)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<bool> ExistsWithNameAsync(string name, TagId? excludeTagId = null, CancellationToken ct = default)
    {
        var trimmedName = name.Trim();

        // The query is only built here and nothing runs until AnyAsync, so the optional filter
        // below is added to the same SQL statement.
        var query = _context.Tags
            .Where(t => t.Name.ToLower() == trimmedName.ToLower());

        if (excludeTagId != null)
        {
            // Leaving out the tag being edited lets it keep its own name without counting as a
            // duplicate of itself.
            query = query.Where(t => t.Id != excludeTagId);
        }

        return await query.AnyAsync(ct);
    }
}
