/*
 * Reads and stages changes to stored user preferences through the shared EF Core context, keyed by
 * a string Key and grouped by Category. Queries run at once, while additions, updates and removals
 * are only tracked: none of these methods calls SaveChanges, so they reach the database once the
 * context is saved.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class UserPreferenceRepository : IUserPreferenceRepository
{
    private readonly RenlaRaDbContext _context;

    public UserPreferenceRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Returns null when no preference has this key.
    /// </summary>
    public async Task<UserPreference?> GetByKeyAsync(string key, CancellationToken ct = default)
    {
        return await _context.UserPreferences
            .FirstOrDefaultAsync(p => p.Key == key, ct);
    }

    /// <summary>
    /// Sorted by Category, then by Key within each category.
    /// </summary>
    public async Task<IReadOnlyList<UserPreference>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.UserPreferences
            .OrderBy(p => p.Category)
            .ThenBy(p => p.Key)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<UserPreference>> GetByCategoryAsync(string category, CancellationToken ct = default)
    {
        return await _context.UserPreferences
            .Where(p => p.Category == category)
            .OrderBy(p => p.Key)
            .ToListAsync(ct);
    }

    public async Task AddAsync(UserPreference preference, CancellationToken ct = default)
    {
        await _context.UserPreferences.AddAsync(preference, ct);
    }

    /// <summary>
    /// Update marks the preference as modified, attaching it if the context does not yet track it;
    /// nothing is awaited, so a completed task is returned.
    /// </summary>
    public Task UpdateAsync(UserPreference preference, CancellationToken ct = default)
    {
        _context.UserPreferences.Update(preference);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(UserPreference preference, CancellationToken ct = default)
    {
        _context.UserPreferences.Remove(preference);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads every row into memory and marks each for removal; on an empty table nothing is
    /// removed.
    /// </summary>
    public async Task DeleteAllAsync(CancellationToken ct = default)
    {
        var allPreferences = await _context.UserPreferences.ToListAsync(ct);
        _context.UserPreferences.RemoveRange(allPreferences);
    }

    public async Task<bool> ExistsAsync(string key, CancellationToken ct = default)
    {
        return await _context.UserPreferences
            .AnyAsync(p => p.Key == key, ct);
    }
}
