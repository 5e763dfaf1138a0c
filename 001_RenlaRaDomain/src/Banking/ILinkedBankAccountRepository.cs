/*
 * Declares asynchronous storage for LinkedBankAccount entities, with reads by connection, internal
 * account and sync flag, and a bulk AddRangeAsync.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Banking;

public interface ILinkedBankAccountRepository
{
    Task<LinkedBankAccount?> GetByIdAsync(LinkedBankAccountId id, CancellationToken ct = default);
    Task<IEnumerable<LinkedBankAccount>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(LinkedBankAccount entity, CancellationToken ct = default);
    Task AddRangeAsync(IEnumerable<LinkedBankAccount> entities, CancellationToken ct = default);
    Task UpdateAsync(LinkedBankAccount entity, CancellationToken ct = default);
    Task DeleteAsync(LinkedBankAccount entity, CancellationToken ct = default);
    Task<IEnumerable<LinkedBankAccount>> GetByConnectionAsync(BankConnectionId connectionId, CancellationToken ct = default);
    /// <summary>
    /// An external account ID is looked up within one connection, so the same external ID under two
    /// connections refers to two records.
    /// </summary>
    Task<LinkedBankAccount?> GetByExternalIdAsync(BankConnectionId connectionId, string externalAccountId, CancellationToken ct = default);
    /// <summary>
    /// Returns a sequence: one internal account may have several linked bank accounts.
    /// </summary>
    Task<IEnumerable<LinkedBankAccount>> GetByInternalAccountAsync(AccountId accountId, CancellationToken ct = default);
    Task<IEnumerable<LinkedBankAccount>> GetEnabledForSyncAsync(CancellationToken ct = default);
    Task<bool> IsAccountLinkedAsync(AccountId accountId, CancellationToken ct = default);
}
