/*
 * Persists statement fetch profiles through the EF Core context. Lookups query the
 * StatementFetchProfiles set directly. Add, update and delete only stage changes in the context's
 * change tracker, so nothing reaches the database until SaveChanges is called on the same context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class StatementFetchProfileRepository : IStatementFetchProfileRepository
{
    private readonly RenlaRaDbContext _context;

    public StatementFetchProfileRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<StatementFetchProfile?> GetByIdAsync(StatementFetchProfileId id, CancellationToken ct = default)
        => await _context.StatementFetchProfiles.FirstOrDefaultAsync(p => p.Id == id, ct);

    /// <summary>
    /// There is no ordering, so if more than one profile shares the account, the database decides
    /// which one comes back. Returns null when no profile matches.
    /// </summary>
    public async Task<StatementFetchProfile?> GetByAccountAsync(AccountId accountId, CancellationToken ct = default)
    => await _context.StatementFetchProfiles.FirstOrDefaultAsync(p => p.AccountId == accountId, ct);

    public async Task AddAsync(StatementFetchProfile profile, CancellationToken ct = default)
        => await _context.StatementFetchProfiles.AddAsync(profile, ct);

    public Task UpdateAsync(StatementFetchProfile profile, CancellationToken ct = default)
    {
        _context.StatementFetchProfiles.Update(profile);
        return Task.CompletedTask;
    }
    
    public Task DeleteAsync(StatementFetchProfile profile, CancellationToken ct = default)
    {
         _context.StatementFetchProfiles.Remove(profile);
        return Task.CompletedTask;
    }
}
