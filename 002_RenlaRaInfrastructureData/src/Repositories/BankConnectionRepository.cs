/*
 * Reads and stages changes for bank connections through one injected EF Core context. Queries
 * filter by id, status, provider, user, item id or token expiry and materialize with ToListAsync,
 * mostly ordered by institution name. Add, update and delete only mark entities in the change
 * tracker and none of them saves, so changes reach the database only once SaveChanges runs on that
 * same context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class BankConnectionRepository : IBankConnectionRepository
{
    private readonly RenlaRaDbContext _context;

    public BankConnectionRepository(RenlaRaDbContext context)
    {
        // Fails at construction if the context is missing, instead of at the first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Returns null when no row matches, and does not Include LinkedAccounts.
    /// GetWithLinkedAccountsAsync loads them.
    /// </summary>
    public async Task<BankConnection?> GetByIdAsync(BankConnectionId id, CancellationToken ct = default)
        => await _context.BankConnections.FirstOrDefaultAsync(b => b.Id == id, ct);

    public async Task<IEnumerable<BankConnection>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.BankConnections
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }

    public async Task AddAsync(BankConnection entity, CancellationToken ct = default)
    {
        // Tracks the entity as Added. No INSERT is issued until the context saves.
        await _context.BankConnections.AddAsync(entity, ct);
    }

    public Task UpdateAsync(BankConnection entity, CancellationToken ct = default)
    {
        // Marks the entity and its reachable graph as Modified, so a later save writes all their
        // columns. The work is synchronous, so a completed task is returned.
        _context.BankConnections.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(BankConnection entity, CancellationToken ct = default)
    {
        // Marks the entity as Deleted. The row goes only when the context saves.
        _context.BankConnections.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(BankConnectionId id, CancellationToken ct = default)
        => await _context.BankConnections.AnyAsync(b => b.Id == id, ct);

    public async Task<IEnumerable<BankConnection>> GetActiveConnectionsAsync(CancellationToken ct = default)
    {
        return await _context.BankConnections
            .Where(b => b.Status == BankConnectionStatus.Active)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<BankConnection>> GetByProviderAsync(BankProvider provider, CancellationToken ct = default)
    {
        return await _context.BankConnections
            .Where(b => b.Provider == provider)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<BankConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default)
    {
        return await _context.BankConnections
            .Where(b => b.UserId == userId)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<BankConnection>> GetConnectionsRequiringAuthAsync(CancellationToken ct = default)
    {
        return await _context.BankConnections
            .Where(b => b.Status == BankConnectionStatus.AuthenticationRequired)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<BankConnection>> GetConnectionsWithExpiringTokensAsync(
        int daysUntilExpiration = 7,
        CancellationToken ct = default)
    {
        // With the default 7 and the time now at noon UTC, any token expiring by noon UTC seven
        // days later matches.
        var expirationThreshold = DateTime.UtcNow.AddDays(daysUntilExpiration);
        // There is no lower bound, so already-expired tokens are included. Rows with a null date
        // are excluded. Results are ordered soonest-expiring first.
        return await _context.BankConnections
            .Where(b => b.TokenExpirationDate != null && b.TokenExpirationDate <= expirationThreshold)
            .OrderBy(b => b.TokenExpirationDate)
            .ToListAsync(ct);
    }

    public async Task<BankConnection?> GetByItemIdAsync(string itemId, CancellationToken ct = default)
    {
        // Compares itemId with InstitutionId and returns the first match or null.
        return await _context.BankConnections
            .FirstOrDefaultAsync(b => b.InstitutionId == itemId, ct);
    }

    public async Task<BankConnection?> GetWithLinkedAccountsAsync(BankConnectionId id, CancellationToken ct = default)
    {
        // Include loads LinkedAccounts in the same query as the connection.
        return await _context.BankConnections
            .Include(b => b.LinkedAccounts)
            .FirstOrDefaultAsync(b => b.Id == id, ct);
    }

    public async Task<IEnumerable<BankConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default)
    {
        return await _context.BankConnections
            .Include(b => b.LinkedAccounts)
            .Where(b => b.Status == BankConnectionStatus.Active)
            .OrderBy(b => b.InstitutionName)
            .ToListAsync(ct);
    }
}
