using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Writes are only staged on the shared context. No method here calls SaveChanges, so the caller
/// must save before anything reaches the database.
/// </summary>
public class BrokerConnectionRepository : IBrokerConnectionRepository
{
    private readonly RenlaRaDbContext _context;

    public BrokerConnectionRepository(RenlaRaDbContext context)
    {
        // A null context is rejected here, so every method can use _context without a null check.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Retrieves a connection by its strongly-typed Id.
    /// Returns null if not found.
    /// </summary>
    public async Task<BrokerConnection?> GetByIdAsync(BrokerConnectionId id, CancellationToken ct = default)
        => await _context.BrokerConnections.FirstOrDefaultAsync(b => b.Id == id, ct);

    /// <summary>Returns all connections, ordered by institution name.</summary>
    public async Task<IEnumerable<BrokerConnection>> GetAllAsync(CancellationToken ct = default)
        => await _context.BrokerConnections
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);

    /// <summary>
    /// Only begins tracking the entity as Added. No row is inserted until the context is saved.
    /// </summary>
    public async Task AddAsync(BrokerConnection entity, CancellationToken ct = default)
        => await _context.BrokerConnections.AddAsync(entity, ct);

    public Task UpdateAsync(BrokerConnection entity, CancellationToken ct = default)
    {
        // Update marks the entity and every entity reachable from it as Modified. Saving then
        // writes all of their columns, not just the changed ones.
        _context.BrokerConnections.Update(entity);
        // The work is synchronous, so a completed task is returned and the cancellation token is
        // never consulted.
        return Task.CompletedTask;
    }

    public Task DeleteAsync(BrokerConnection entity, CancellationToken ct = default)
    {
        // Remove attaches an untracked entity first and marks it Deleted. The row is deleted only
        // when the context is saved.
        _context.BrokerConnections.Remove(entity);
        // This is synchronous like UpdateAsync, and the token is likewise unused.
        return Task.CompletedTask;
    }

    /// <summary>
    /// AnyAsync checks for the row without loading or tracking the entity, which is cheaper than
    /// GetByIdAsync when only presence matters.
    /// </summary>
    public async Task<bool> ExistsAsync(BrokerConnectionId id, CancellationToken ct = default)
        => await _context.BrokerConnections.AnyAsync(b => b.Id == id, ct);

    // ── IBrokerConnectionRepository ───────────────────────────────────────────

    /// <summary>Returns only connections with Active status, ordered by institution name.</summary>
    public async Task<IEnumerable<BrokerConnection>> GetActiveConnectionsAsync(CancellationToken ct = default)
        => await _context.BrokerConnections
            .Where(b => b.Status == BrokerConnectionStatus.Active)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);

    /// <summary>Returns connections filtered by provider, ordered by institution name.</summary>
    public async Task<IEnumerable<BrokerConnection>> GetByProviderAsync(BrokerProvider provider, CancellationToken ct = default)
        => await _context.BrokerConnections
            .Where(b => b.Provider == provider)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);

    /// <summary>Returns all connections owned by a specific user.</summary>
    public async Task<IEnumerable<BrokerConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default)
        => await _context.BrokerConnections
            .Where(b => b.UserId == userId)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);

    /// <summary>
    /// Retrieves a connection with its linked accounts eagerly loaded.
    /// </summary>
    public async Task<BrokerConnection?> GetWithLinkedAccountsAsync(BrokerConnectionId id, CancellationToken ct = default)
        => await _context.BrokerConnections
            .Include(b => b.LinkedAccounts)
            .FirstOrDefaultAsync(b => b.Id == id, ct);

    /// <summary>
    /// Returns active connections with linked accounts eagerly loaded.
    /// </summary>
    public async Task<IEnumerable<BrokerConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default)
        => await _context.BrokerConnections
            .Include(b => b.LinkedAccounts)
            .Where(b => b.Status == BrokerConnectionStatus.Active)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);

    /// <summary>
    /// Retrieves the first active connection for a provider, with its linked accounts eagerly loaded.
    /// </summary>
    public async Task<BrokerConnection?> GetFirstByProviderAsync(BrokerProvider provider, CancellationToken ct = default)
        => await _context.BrokerConnections
            .Include(b => b.LinkedAccounts)
            .Where(b => b.Provider == provider && b.Status == BrokerConnectionStatus.Active)
            .FirstOrDefaultAsync(ct);
}
