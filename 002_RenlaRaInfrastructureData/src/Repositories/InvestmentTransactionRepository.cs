/*
 * Reads and stages writes of investment transactions through an EF Core context, with lookups by
 * id, import id, account, security, type and inclusive date range. Each query that returns
 * entities also loads the related Security. All list queries order newest first by Date. Add,
 * Update and Delete only change what the context tracks, and no method here calls SaveChanges. A
 * null account id in the optional-filter methods means all accounts.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class InvestmentTransactionRepository : IInvestmentTransactionRepository
{
    /// <summary>
    /// Each instance keeps only this context, so every change it stages lives in the context passed
    /// in.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public InvestmentTransactionRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<InvestmentTransaction?> GetByIdAsync(InvestmentTransactionId id, CancellationToken cancellationToken = default)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    /// <summary>
    /// This is an explicit interface implementation, so it can be called only through an
    /// IRepository reference. It returns transactions from every account, newest first.
    /// </summary>
    async Task<IEnumerable<InvestmentTransaction>> Domain.Common.IRepository<InvestmentTransaction, InvestmentTransactionId>.GetAllAsync(CancellationToken cancellationToken)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.AccountId == accountId)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive, so a transaction dated exactly on startDate or endDate is
    /// returned. If startDate is later than endDate, no row can match and the list is empty.
    /// </summary>
    public async Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAndDateRangeAsync(
        AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.AccountId == accountId && t.Date >= startDate && t.Date <= endDate)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvestmentTransaction>> GetBySecurityAsync(SecurityId securityId, CancellationToken cancellationToken = default)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.SecurityId == securityId)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> ExistsByImportIdAsync(string importId, CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace import id returns false without querying, so such values
        // never count as an existing import.
        if (string.IsNullOrWhiteSpace(importId))
            return false;

        return await _context.InvestmentTransactions
            .AnyAsync(t => t.ImportId == importId, cancellationToken);
    }

    public async Task<InvestmentTransaction?> GetByImportIdAsync(string importId, CancellationToken cancellationToken = default)
    {
        // As with the existence check, a blank import id returns null without querying the
        // database.
        if (string.IsNullOrWhiteSpace(importId))
            return null;

        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .FirstOrDefaultAsync(t => t.ImportId == importId, cancellationToken);
    }

    /// <summary>
    /// Take is applied after the descending sort, so a count of 50 yields the 50 latest
    /// transactions, and fewer if the account has fewer. Transactions with the same Date come back
    /// in no defined order.
    /// </summary>
    public async Task<IReadOnlyList<InvestmentTransaction>> GetRecentAsync(AccountId accountId, int count = 50, CancellationToken cancellationToken = default)
    {
        return await _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.AccountId == accountId)
            .OrderByDescending(t => t.Date)
            .Take(count)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvestmentTransaction>> GetWithSecuritiesAsync(AccountId? accountId = null, CancellationToken cancellationToken = default)
    {
        var query = _context.InvestmentTransactions
            .Include(t => t.Security)
            .AsQueryable();

        // Filters are composed onto the query before it runs, so the account condition becomes
        // part of the database query.
        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId);
        }

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvestmentTransaction>> GetByTypeAsync(
        InvestmentTransactionType type,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default)
    {
        // The type filter is always applied, and the account filter is added only when an account
        // id is given.
        var query = _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.Type == type);

        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId);
        }

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvestmentTransaction>> GetDividendsAsync(
        DateOnly startDate,
        DateOnly endDate,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default)
    {
        var query = _context.InvestmentTransactions
            .Include(t => t.Security)
            .Where(t => t.Type == InvestmentTransactionType.Dividend && t.Date >= startDate && t.Date <= endDate);

        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId);
        }

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    public async Task<decimal> GetTotalDividendsAsync(
        DateOnly startDate,
        DateOnly endDate,
        AccountId? accountId = null,
        CancellationToken cancellationToken = default)
    {
        // Security is not loaded because only the amounts are needed for the total.
        var query = _context.InvestmentTransactions
            .Where(t => t.Type == InvestmentTransactionType.Dividend && t.Date >= startDate && t.Date <= endDate);

        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId);
        }

        // The matching rows are loaded and summed in memory rather than in the database. For
        // dividends of 10.50 and 4.25 the result is 14.75, and no matches give 0.
        var transactions = await query.ToListAsync(cancellationToken);
        return transactions.Sum(t => t.Amount.Amount);
    }

    public async Task AddAsync(InvestmentTransaction transaction, CancellationToken cancellationToken = default)
    {
        // Adding only marks the entity as Added in the context, and it is inserted when the
        // context is saved.
        await _context.InvestmentTransactions.AddAsync(transaction, cancellationToken);
    }

    public Task UpdateAsync(InvestmentTransaction transaction, CancellationToken cancellationToken = default)
    {
        // Update marks the entity as Modified so that it is written on the next save, and the
        // method completes synchronously.
        _context.InvestmentTransactions.Update(transaction);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(InvestmentTransaction transaction, CancellationToken cancellationToken = default)
    {
        // Remove marks the entity for deletion on the next save.
        _context.InvestmentTransactions.Remove(transaction);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(InvestmentTransactionId id, CancellationToken cancellationToken = default)
    {
        // This checks existence in the database without loading the entity or its Security.
        return await _context.InvestmentTransactions.AnyAsync(t => t.Id == id, cancellationToken);
    }
}
