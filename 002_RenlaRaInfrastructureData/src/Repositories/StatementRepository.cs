/*
 * Reads and writes Statement entities through an Entity Framework Core context supplied by the
 * constructor. The list queries return statements ordered by PeriodEnd, newest first. Add, update
 * and delete only stage changes in the context's change tracker, so nothing reaches the database
 * until SaveChanges is called on that context.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Statements;
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class StatementRepository : IStatementRepository
{
    private readonly RenlaRaDbContext _context;

    public StatementRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Statement?> GetByIdAsync(StatementId id, CancellationToken cancellationToken = default)
    {
        return await _context.Statements.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<IEnumerable<Statement>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.Statements.OrderByDescending(s => s.PeriodEnd).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Statement>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        return await _context.Statements
            .Where(s => s.AccountId == accountId)
            .OrderByDescending(s => s.PeriodEnd)
            .ToListAsync(cancellationToken);
    }

    public async Task<Statement?> GetLatestByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // Takes the first row of the descending PeriodEnd order, or null if the account has no
        // statements; if two statements share a PeriodEnd, which one comes back is not fixed.
        return await _context.Statements
            .Where(s => s.AccountId == accountId)
            .OrderByDescending(s => s.PeriodEnd)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Statement>> GetByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
    {
        // Keeps only statements whose whole period lies inside the inclusive range; for a range of
        // Feb 1 to Feb 28, a statement running Jan 25 to Feb 24 is left out because its
        // PeriodStart falls before startDate.
        return await _context.Statements
            .Where(s => s.AccountId == accountId && s.PeriodStart >= startDate && s.PeriodEnd <= endDate)
            .OrderByDescending(s => s.PeriodEnd)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(Statement statement, CancellationToken cancellationToken = default)
    {
        await _context.Statements.AddAsync(statement, cancellationToken);
    }

    public Task UpdateAsync(Statement statement, CancellationToken cancellationToken = default)
    {
        // Update marks the entity as modified without any I/O, so a completed task is returned and
        // the token goes unused.
        _context.Statements.Update(statement);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Statement statement, CancellationToken cancellationToken = default)
    {
        _context.Statements.Remove(statement);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(StatementId id, CancellationToken cancellationToken = default)
    {
        return await _context.Statements.AnyAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<Statement?> GetWithLinesAsync(StatementId id, CancellationToken cancellationToken = default)
    {
        // Include loads the Lines collection in the same query; GetByIdAsync does not load Lines.
        return await _context.Statements
            .Include(s => s.Lines)
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }
}
