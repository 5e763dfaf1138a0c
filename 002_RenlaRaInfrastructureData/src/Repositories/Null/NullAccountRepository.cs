/*
 * Stands in for the account store with a version that holds nothing. Every query resolves at once
 * to null, an empty sequence, false or zero money, and every write returns a completed task
 * without keeping the entity. Callers can run against it without a database, but nothing they add
 * can be read back.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullAccountRepository : IAccountRepository
{
    /// <summary>
    /// Returns null for any id rather than throwing, so callers must handle a missing account.
    /// </summary>
    public Task<Account> GetByIdAsync(AccountId id, CancellationToken ct = default)
        => Task.FromResult<Account>(null);
    
    public Task<IEnumerable<Account>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task AddAsync(Account entity, CancellationToken ct = default)
        => Task.CompletedTask;
    
    public Task UpdateAsync(Account entity, CancellationToken ct = default)
        => Task.CompletedTask;
    
    public Task DeleteAsync(Account entity, CancellationToken ct = default)
        => Task.CompletedTask;
    
    /// <summary>
    /// Returns false even right after AddAsync with the same id, because AddAsync keeps nothing.
    /// </summary>
    public Task<bool> ExistsAsync(AccountId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<IEnumerable<Account>> GetActiveAccountsAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task<IEnumerable<Account>> GetByTypeAsync(AccountType type, CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task<IEnumerable<Account>> GetByUsageTypeAsync(UsageType usageType, CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task<Account> GetByNameAsync(string name, CancellationToken ct = default)
        => Task.FromResult<Account>(null);
    
    /// <summary>
    /// The zero amount is built in the requested currency, so callers that add or compare it with
    /// other money in that currency keep a consistent currency.
    /// </summary>
    public Task<Money> GetTotalBalanceAsync(FinancialClass financialClass, Currency currency, CancellationToken ct = default)
        => Task.FromResult(Money.Zero(currency));
    
    public Task<IEnumerable<Account>> GetByBankConnectionAsync(BankConnectionId connectionId, CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task<IEnumerable<Account>> GetByGroupAsync(AccountGroupId groupId, CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    public Task<IEnumerable<Account>> GetByBusinessAsync(BusinessId businessId, CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Account>());
    
    /// <summary>
    /// Always false, so any uniqueness check on account names passes, whatever excludeId is.
    /// </summary>
    public Task<bool> NameExistsAsync(string name, AccountId excludeId = null, CancellationToken ct = default)
        => Task.FromResult(false);
}
