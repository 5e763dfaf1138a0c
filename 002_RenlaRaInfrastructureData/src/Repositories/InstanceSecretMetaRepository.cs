/*
 * Wraps the injected EF Core context to read, add and update instance secret metadata. No method
 * here saves, so additions and updates stay only tracked until SaveChanges runs on that context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class InstanceSecretMetaRepository : IInstanceSecretMetaRepository
{
    private readonly RenlaRaDbContext _context;

    public InstanceSecretMetaRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<InstanceSecretMeta?> GetAsync(CancellationToken ct = default)
    {
        // Sorting by CreatedAt makes the choice repeatable when several rows exist: the oldest row
        // wins. An empty table gives null.
        return await _context.InstanceSecretMeta
            .OrderBy(m => m.CreatedAt)
            .FirstOrDefaultAsync(ct);
    }

    public async Task AddAsync(InstanceSecretMeta meta, CancellationToken ct = default)
    {
        await _context.InstanceSecretMeta.AddAsync(meta, ct);
    }

    public Task UpdateAsync(InstanceSecretMeta meta, CancellationToken ct = default)
    {
        _context.InstanceSecretMeta.Update(meta);
        return Task.CompletedTask;
    }
}
