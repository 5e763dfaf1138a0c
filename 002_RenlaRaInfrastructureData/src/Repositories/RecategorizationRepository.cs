/*
 * Reads recategorization runs and their snapshots, and stages changes to them, through one EF Core
 * context. The add, update and delete methods only mark entities in the context's change tracker.
 * Nothing reaches the database until the caller saves that context, so several staged calls can be
 * committed together. Queries run right away, and run listings come newest first by start time.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class RecategorizationRepository : IRecategorizationRepository
{
    private readonly RenlaRaDbContext _context;

    public RecategorizationRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no run has this id, even though the return type is not
    /// marked nullable.
    /// </summary>
    public async Task<RecategorizationRun> GetByIdAsync(RecategorizationRunId id, CancellationToken ct = default)
    {
        return await _context.RecategorizationRuns
            .FirstOrDefaultAsync(r => r.Id == id, ct);
    }

    public async Task<IEnumerable<RecategorizationRun>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.RecategorizationRuns
            .OrderByDescending(r => r.StartedAt)
            .ToListAsync(ct);
    }

    public async Task AddAsync(RecategorizationRun entity, CancellationToken ct = default)
    {
        await _context.RecategorizationRuns.AddAsync(entity, ct);
    }

    /// <summary>
    /// Update marks the entity as modified, so all its columns are written on save. Nothing is
    /// awaited, so the token goes unused.
    /// </summary>
    public Task UpdateAsync(RecategorizationRun entity, CancellationToken ct = default)
    {
        _context.RecategorizationRuns.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(RecategorizationRun entity, CancellationToken ct = default)
    {
        _context.RecategorizationRuns.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(RecategorizationRunId id, CancellationToken ct = default)
    {
        return await _context.RecategorizationRuns.AnyAsync(r => r.Id == id, ct);
    }

    public async Task AddSnapshotAsync(RecategorizationSnapshot snapshot, CancellationToken ct = default)
    {
        await _context.RecategorizationSnapshots.AddAsync(snapshot, ct);
    }

    /// <summary>
    /// Every snapshot is only staged for insert, and an empty sequence stages nothing.
    /// </summary>
    public async Task AddSnapshotsAsync(IEnumerable<RecategorizationSnapshot> snapshots, CancellationToken ct = default)
    {
        await _context.RecategorizationSnapshots.AddRangeAsync(snapshots, ct);
    }

    /// <summary>
    /// No ordering is applied, so snapshot order is whatever the database returns.
    /// </summary>
    public async Task<IReadOnlyList<RecategorizationSnapshot>> GetSnapshotsByRunAsync(RecategorizationRunId runId, CancellationToken ct = default)
    {
        return await _context.RecategorizationSnapshots
            .Where(s => s.RunId == runId)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Take(count) caps the newest-first list. With the default of 10 and 25 stored runs, only the
    /// 10 latest come back, and a count of 0 yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<RecategorizationRun>> GetRecentRunsAsync(int count = 10, CancellationToken ct = default)
    {
        return await _context.RecategorizationRuns
            .OrderByDescending(r => r.StartedAt)
            .Take(count)
            .ToListAsync(ct);
    }
}
