/*
 * Reads accounts and stages their changes through the injected context. List queries filter by
 * status, type, usage, bank connection, group or business, and all sort by display order and then
 * name. Add, update and remove only change tracker state, which is why the latter two return
 * completed tasks. The balance total filters by currency in memory after an SQL filter by class
 * and status.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Accounts over the context. Nothing is written until the unit of work saves.
/// </summary>
public class AccountRepository : IAccountRepository
{
    /// <summary>
    /// Injected and never disposed here; entities the queries return are tracked by this same
    /// context.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public AccountRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Account?> GetByIdAsync(AccountId id, CancellationToken ct = default)
        => await _context.Accounts.FirstOrDefaultAsync(a => a.Id == id, ct);

    public async Task<IEnumerable<Account>> GetAllAsync(CancellationToken ct = default)
        => await Ordered(_context.Accounts).ToListAsync(ct);

    public async Task AddAsync(Account entity, CancellationToken ct = default)
        => await _context.Accounts.AddAsync(entity, ct);

    /// <summary>
    /// A tracked account's changes are already known to the context; a detached one is attached
    /// with all its values marked changed.
    /// </summary>
    public Task UpdateAsync(Account entity, CancellationToken ct = default)
    {
        // Calling Update on an account the context already tracks would mark it Modified with
        // every property changed. The check keeps the save to the columns that actually changed.
        if (_context.Entry(entity).State == EntityState.Detached)
            _context.Accounts.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Account entity, CancellationToken ct = default)
    {
        // Remove marks a tracked or detached account Deleted. An account that was added but never
        // saved is simply dropped from tracking.
        _context.Accounts.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(AccountId id, CancellationToken ct = default)
        => await _context.Accounts.AnyAsync(a => a.Id == id, ct);

    public async Task<IEnumerable<Account>> GetActiveAccountsAsync(CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.Status == AccountStatus.Active)).ToListAsync(ct);

    public async Task<IEnumerable<Account>> GetByTypeAsync(AccountType type, CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.AccountType == type)).ToListAsync(ct);

    public async Task<IEnumerable<Account>> GetByUsageTypeAsync(UsageType usageType, CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.UsageType == usageType)).ToListAsync(ct);

    /// <summary>
    /// Compares with ==, so whether case matters depends on the database collation, unlike
    /// NameExistsAsync, which lowers both sides.
    /// </summary>
    public async Task<Account?> GetByNameAsync(string name, CancellationToken ct = default)
        => await _context.Accounts.FirstOrDefaultAsync(a => a.Name == name, ct);

    /// <summary>
    /// Sums the current balances of the active accounts of one class held in the given currency;
    /// accounts in other currencies are left out rather than converted.
    /// </summary>
    public async Task<Money> GetTotalBalanceAsync(FinancialClass financialClass, Currency currency, CancellationToken ct = default)
    {
        // Class and status are filtered in SQL; every matching account is loaded before the
        // currency check.
        var accounts = await _context.Accounts
            .Where(a => a.FinancialClass == financialClass && a.Status == AccountStatus.Active)
            .ToListAsync(ct);

        // With active accounts of 100 USD, 50 USD and 30 EUR and USD requested, the total is 150
        // USD. With no match, the sum of nothing gives 0 in the requested currency.
        var total = accounts
            .Where(a => a.CurrentBalance.Currency == currency)
            .Sum(a => a.CurrentBalance.Amount);
        return new Money(total, currency);
    }

    public async Task<IEnumerable<Account>> GetByBankConnectionAsync(BankConnectionId connectionId, CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.BankConnectionId == connectionId)).ToListAsync(ct);

    public async Task<IEnumerable<Account>> GetByGroupAsync(AccountGroupId groupId, CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.GroupId == groupId)).ToListAsync(ct);

    public async Task<IEnumerable<Account>> GetByBusinessAsync(BusinessId businessId, CancellationToken ct = default)
        => await Ordered(_context.Accounts.Where(a => a.BusinessId == businessId)).ToListAsync(ct);

    /// <summary>
    /// Names compare without regard to case, so "Checking" and "checking" collide.
    /// </summary>
    public async Task<bool> NameExistsAsync(string name, AccountId? excludeId = null, CancellationToken ct = default)
    {
        // Lowering both sides in the query makes the comparison case-insensitive whatever the
        // column collation is.
        var query = _context.Accounts.Where(a => a.Name.ToLower() == name.ToLower());
        // When excludeId is set, the account being renamed does not count as a clash with itself.
        if (excludeId is not null)
            query = query.Where(a => a.Id != excludeId);
        return await query.AnyAsync(ct);
    }

    /// <summary>
    /// The one sort for lists; accounts with equal DisplayOrder fall back to name order.
    /// </summary>
    private static IQueryable<Account> Ordered(IQueryable<Account> query)
        => query.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Name);
}
