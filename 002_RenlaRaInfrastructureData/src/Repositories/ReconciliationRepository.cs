/*
 * Reads reconciliations from the EF Core context, filtered by account, status or statement date,
 * and queues adds, updates and deletes on that same context's change tracker. The read methods run
 * their queries at once. AddAsync, UpdateAsync and DeleteAsync only mark entities, so nothing is
 * written to the database until changes are saved on this context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class ReconciliationRepository : IReconciliationRepository
{
    /// <summary>
    /// Every method works through this one context, so the entities it marks stay pending here
    /// until saved.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public ReconciliationRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Reconciliation?> GetByIdAsync(ReconciliationId id, CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
    }

    /// <summary>
    /// Sorted newest statement first; rows sharing a StatementDate come back in no defined order.
    /// </summary>
    public async Task<IEnumerable<Reconciliation>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .OrderByDescending(r => r.StatementDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Reconciliation>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .Where(r => r.AccountId == accountId)
            .OrderByDescending(r => r.StatementDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Sorts the account's completed reconciliations by statement date and returns the latest, or
    /// null when there are none.
    /// </summary>
    public async Task<Reconciliation?> GetLastCompletedAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .Where(r => r.AccountId == accountId && r.Status == ReconciliationStatus.Completed)
            .OrderByDescending(r => r.StatementDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// There is no ordering, so if several rows match, any one of them may be returned; null when
    /// none match.
    /// </summary>
    public async Task<Reconciliation?> GetInProgressAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .Where(r => r.AccountId == accountId && r.Status == ReconciliationStatus.InProgress)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Needs an exact match on the date as well as on the account and status; null when none match.
    /// </summary>
    public async Task<Reconciliation?> GetCompletedByStatementDateAsync(AccountId accountId, DateOnly statementDate, CancellationToken cancellationToken = default)
    {
        return await _context.Reconciliations
            .Where(r => r.AccountId == accountId
                && r.Status == ReconciliationStatus.Completed
                && r.StatementDate == statementDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task AddAsync(Reconciliation reconciliation, CancellationToken cancellationToken = default)
    {
        await _context.Reconciliations.AddAsync(reconciliation, cancellationToken);
    }

    /// <summary>
    /// Marks the entity as Modified for the next save; no database work happens here, so the task
    /// is already complete.
    /// </summary>
    public Task UpdateAsync(Reconciliation reconciliation, CancellationToken cancellationToken = default)
    {
        _context.Reconciliations.Update(reconciliation);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Reconciliation reconciliation, CancellationToken cancellationToken = default)
    {
        // The row is deleted only when the context saves.
        _context.Reconciliations.Remove(reconciliation);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(ReconciliationId id, CancellationToken cancellationToken = default)
    {
        // Runs as an existence check on the database without loading the entity.
        return await _context.Reconciliations
            .AnyAsync(r => r.Id == id, cancellationToken);
    }
}
