/*
 * Reads and stages writes for AI usage records through the EF Core context's AIUsageRecords set.
 * List queries return the newest records first by OccurredAt, and the date range includes both its
 * start and its end. Add, update and delete only stage changes in the context, and those changes
 * reach the database when the context saves.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// General repository for AI usage records.
/// </summary>
public class AIUsageRepository : IAIUsageRepository
{
    /// <summary>
    /// Every method uses this context, so changes staged by one call stay tracked until the context
    /// saves.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public AIUsageRepository(RenlaRaDbContext context)
    {
        // A null context fails here at construction rather than on the first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <inheritdoc />
    public async Task<AIUsageRecord?> GetByIdAsync(AIUsageRecordId id, CancellationToken ct = default)
        => await _context.AIUsageRecords.FirstOrDefaultAsync(r => r.Id == id, ct);

    /// <inheritdoc />
    public async Task<IEnumerable<AIUsageRecord>> GetAllAsync(CancellationToken ct = default)
        => await _context.AIUsageRecords.OrderByDescending(r => r.OccurredAt).ToListAsync(ct);

    /// <inheritdoc />
    public async Task<IReadOnlyList<AIUsageRecord>> GetByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct = default)
        => await _context.AIUsageRecords
            .Where(r => r.OccurredAt >= start && r.OccurredAt <= end)
            .OrderByDescending(r => r.OccurredAt)
            .ToListAsync(ct);

    /// <inheritdoc />
    public async Task AddAsync(AIUsageRecord entity, CancellationToken ct = default)
        => await _context.AIUsageRecords.AddAsync(entity, ct);

    /// <inheritdoc />
    public Task UpdateAsync(AIUsageRecord entity, CancellationToken ct = default)
    {
        // Marks the entity as modified without any database work, so a completed task is returned.
        _context.AIUsageRecords.Update(entity);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task DeleteAsync(AIUsageRecord entity, CancellationToken ct = default)
    {
        // The row is deleted only when the context saves.
        _context.AIUsageRecords.Remove(entity);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task<bool> ExistsAsync(AIUsageRecordId id, CancellationToken ct = default)
        => await _context.AIUsageRecords.AnyAsync(r => r.Id == id, ct);
}
