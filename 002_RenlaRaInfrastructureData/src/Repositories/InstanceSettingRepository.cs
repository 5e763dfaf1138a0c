/*
 * Gives access to instance settings, keyed by category and key, over the injected EF Core context.
 * Reads query the database directly. Add, update and delete only change tracking state, so nothing
 * persists until the context is saved.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class InstanceSettingRepository : IInstanceSettingRepository
{
    private readonly RenlaRaDbContext _context;

    public InstanceSettingRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<InstanceSetting?> GetByKeyAsync(string category, string key, CancellationToken ct = default)
    {
        // Both category and key must match, so the same key under two categories counts as two
        // settings. No match gives null.
        return await _context.InstanceSettings
            .FirstOrDefaultAsync(s => s.Category == category && s.Key == key, ct);
    }

    public async Task<IReadOnlyList<InstanceSetting>> GetAllAsync(CancellationToken ct = default)
    {
        // Sorting by category, then key, gives a stable listing order.
        return await _context.InstanceSettings
            .OrderBy(s => s.Category)
            .ThenBy(s => s.Key)
            .ToListAsync(ct);
    }

    public async Task AddAsync(InstanceSetting setting, CancellationToken ct = default)
    {
        await _context.InstanceSettings.AddAsync(setting, ct);
    }

    public Task UpdateAsync(InstanceSetting setting, CancellationToken ct = default)
    {
        // Update marks every property modified, so all columns are written on save.
        _context.InstanceSettings.Update(setting);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(InstanceSetting setting, CancellationToken ct = default)
    {
        _context.InstanceSettings.Remove(setting);
        return Task.CompletedTask;
    }
}
