/*
 * Reads and writes installation-level settings rows through one injected GlobalSettingsDbContext,
 * finding each row by its Category and Key pair. Every method shares that one context, and each
 * write method calls SaveChangesAsync before returning, so a single call persists its own change
 * without a separate commit step.
 */
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Desktop.Data;

/// <summary>
/// Repository for managing global settings in the desktop-local SQLite database.
/// Global settings are installation-level settings that apply across all tenants.
/// </summary>
public class GlobalSettingsRepository : IGlobalSettingsRepository
{
    private readonly GlobalSettingsDbContext _context;

    /// <summary>
    /// Creates a new instance of <see cref="GlobalSettingsRepository"/>.
    /// </summary>
    public GlobalSettingsRepository(GlobalSettingsDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <inheritdoc />
    public async Task<AppSetting?> GetAsync(string category, string key, CancellationToken ct = default)
    {
        // Returns null when nothing matches; the unique index on Category and Key means at most
        // one row can match.
        return await _context.AppSettings
            .FirstOrDefaultAsync(s => s.Category == category && s.Key == key, ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<AppSetting>> GetByCategoryAsync(string category, CancellationToken ct = default)
    {
        // A category with no rows gives an empty list, not null; rows come back sorted by Key.
        return await _context.AppSettings
            .Where(s => s.Category == category)
            .OrderBy(s => s.Key)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<AppSetting>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.AppSettings
            .OrderBy(s => s.Category)
            .ThenBy(s => s.Key)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task SetAsync(string category, string key, string? value, string valueType, bool isEncrypted = false, CancellationToken ct = default)
    {
        // Looks up the row first so that a repeated Category and Key updates it in place instead
        // of inserting a duplicate the unique index would reject.
        var existing = await _context.AppSettings
            .FirstOrDefaultAsync(s => s.Category == category && s.Key == key, ct);

        if (existing is not null)
        {
            existing.Value = value;
            existing.ValueType = valueType;
            existing.IsEncrypted = isEncrypted;
            // CreatedAt is left as it was; only UpdatedAt moves forward on an update.
            existing.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            var newSetting = new AppSetting
            {
                Category = category,
                Key = key,
                Value = value,
                ValueType = valueType,
                IsEncrypted = isEncrypted,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            await _context.AppSettings.AddAsync(newSetting, ct);
        }

        // One save covers both branches, whether the row was modified or newly added.
        await _context.SaveChangesAsync(ct);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string category, string key, CancellationToken ct = default)
    {
        var existing = await _context.AppSettings
            .FirstOrDefaultAsync(s => s.Category == category && s.Key == key, ct);

        // Deleting a key that does not exist does nothing: no exception and no save.
        if (existing is not null)
        {
            _context.AppSettings.Remove(existing);
            await _context.SaveChangesAsync(ct);
        }
    }

    /// <inheritdoc />
    public async Task DeleteCategoryAsync(string category, CancellationToken ct = default)
    {
        var settings = await _context.AppSettings
            .Where(s => s.Category == category)
            .ToListAsync(ct);

        // An empty category skips the save entirely.
        if (settings.Count > 0)
        {
            _context.AppSettings.RemoveRange(settings);
            await _context.SaveChangesAsync(ct);
        }
    }

    /// <inheritdoc />
    public async Task<bool> ExistsAsync(string category, string key, CancellationToken ct = default)
    {
        // AnyAsync asks the database for existence only, without loading or tracking the row.
        return await _context.AppSettings
            .AnyAsync(s => s.Category == category && s.Key == key, ct);
    }
}
