/*
 * Provides Entity Framework Core data access for linked bank accounts through one injected
 * RenlaRaDbContext. Queries read from its LinkedBankAccounts set and return materialized lists or
 * single rows. Add, update and delete only stage changes on the context's change tracker. No
 * method here calls SaveChanges, so the caller must save the context before staged writes reach
 * the database.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class LinkedBankAccountRepository(RenlaRaDbContext context) : ILinkedBankAccountRepository
{
    /// <summary>
    /// A null context fails at construction rather than on the first query.
    /// </summary>
    private readonly RenlaRaDbContext _context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Returns null when no row has this id.
    /// </summary>
    public async Task<LinkedBankAccount?> GetByIdAsync(LinkedBankAccountId id, CancellationToken ct = default)
    {
        return await _context.LinkedBankAccounts
            .FirstOrDefaultAsync(l => l.Id == id, ct);
    }

    /// <summary>
    /// Sorted by Name so that listings come back in a stable order.
    /// </summary>
    public async Task<IEnumerable<LinkedBankAccount>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.LinkedBankAccounts
            .OrderBy(l => l.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Only begins tracking the entity as Added; it is inserted when the context is saved.
    /// </summary>
    public async Task AddAsync(LinkedBankAccount entity, CancellationToken ct = default)
    {
        await _context.LinkedBankAccounts.AddAsync(entity, ct);
    }

    public async Task AddRangeAsync(IEnumerable<LinkedBankAccount> entities, CancellationToken ct = default)
    {
        await _context.LinkedBankAccounts.AddRangeAsync(entities, ct);
    }

    /// <summary>
    /// Update attaches the entity and marks it Modified, so saving writes all of its columns.
    /// Nothing is awaited, so the task is already complete.
    /// </summary>
    public Task UpdateAsync(LinkedBankAccount entity, CancellationToken ct = default)
    {
        _context.LinkedBankAccounts.Update(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the entity Deleted; the row stays in the database until the context is saved.
    /// </summary>
    public Task DeleteAsync(LinkedBankAccount entity, CancellationToken ct = default)
    {
        _context.LinkedBankAccounts.Remove(entity);
        return Task.CompletedTask;
    }
    
    public async Task<IEnumerable<LinkedBankAccount>> GetByConnectionAsync(
        BankConnectionId connectionId,
        CancellationToken ct = default)
    {
        return await _context.LinkedBankAccounts
            .Where(l => l.ConnectionId == connectionId)
            .OrderBy(l => l.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    ///     Get by provider-side account id (idempotent matching for sync).
    /// </summary>
    public async Task<LinkedBankAccount?> GetByExternalIdAsync(
        BankConnectionId connectionId,
        string externalAccountId,
        CancellationToken ct = default)
    {
        // The external id is matched only within one connection, so the same provider id under
        // another connection is a different row.
        return await _context.LinkedBankAccounts
            .FirstOrDefaultAsync(l =>
                    l.ConnectionId == connectionId &&
                    l.ExternalAccountId == externalAccountId,
                ct);
    }

    public async Task<IEnumerable<LinkedBankAccount>> GetByInternalAccountAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        // Unordered, unlike the Name-sorted lists above.
        return await _context.LinkedBankAccounts
            .Where(l => l.InternalAccountId == accountId)
            .ToListAsync(ct);
    }

    /// <summary>
    ///     Enabled accounts with a concrete internal account linked, across active connections.
    ///     Used by the background sync loop.
    /// </summary>
    public async Task<IEnumerable<LinkedBankAccount>> GetEnabledForSyncAsync(CancellationToken ct = default)
    {
        // Include loads Connection so callers can use it without another query. Rows with no
        // internal account, disabled rows, and rows whose connection is not Active are all left
        // out.
        return await _context.LinkedBankAccounts
            .Include(l => l.Connection)
            .Where(l =>
                l.IsEnabled &&
                l.InternalAccountId != null &&
                l.Connection.Status == BankConnectionStatus.Active)
            .ToListAsync(ct);
    }

    /// <summary>
    ///     Returns whether the given internal account is already linked to any
    ///     provider-sourced connection.
    /// </summary>
    public async Task<bool> IsAccountLinkedAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        // Matches any row with this internal account, whether or not it is enabled and whatever
        // its connection status.
        return await _context.LinkedBankAccounts
            .AnyAsync(l => l.InternalAccountId == accountId, ct);
    }
}
