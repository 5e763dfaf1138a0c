/*
 * Implements ILinkedBankAccountRepository without storage. Lookups yield null or an empty
 * sequence. IsAccountLinkedAsync is false for every account, and the write methods return a
 * completed task. Since nothing is recorded, linking an account through AddAsync or AddRangeAsync
 * never makes it visible to GetByConnectionAsync, GetByInternalAccountAsync or
 * IsAccountLinkedAsync.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullLinkedBankAccountRepository : ILinkedBankAccountRepository
{
    public Task<LinkedBankAccount?> GetByIdAsync(LinkedBankAccountId id, CancellationToken ct = default) => Task.FromResult<LinkedBankAccount?>(null);
    public Task<IEnumerable<LinkedBankAccount>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<LinkedBankAccount>());
    public Task AddAsync(LinkedBankAccount entity, CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// The entities sequence is never enumerated, so a lazily built sequence's side effects do not
    /// run and a null argument is accepted.
    /// </summary>
    public Task AddRangeAsync(IEnumerable<LinkedBankAccount> entities, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(LinkedBankAccount entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(LinkedBankAccount entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<IEnumerable<LinkedBankAccount>> GetByConnectionAsync(BankConnectionId connectionId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<LinkedBankAccount>());
    /// <summary>
    /// Neither connectionId nor externalAccountId is examined, and every pair yields null.
    /// </summary>
    public Task<LinkedBankAccount?> GetByExternalIdAsync(BankConnectionId connectionId, string externalAccountId, CancellationToken ct = default) => Task.FromResult<LinkedBankAccount?>(null);
    public Task<IEnumerable<LinkedBankAccount>> GetByInternalAccountAsync(AccountId accountId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<LinkedBankAccount>());
    public Task<IEnumerable<LinkedBankAccount>> GetEnabledForSyncAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<LinkedBankAccount>());
    /// <summary>
    /// False for any account, so every account looks unlinked even after AddAsync.
    /// </summary>
    public Task<bool> IsAccountLinkedAsync(AccountId accountId, CancellationToken ct = default) => Task.FromResult(false);
}
