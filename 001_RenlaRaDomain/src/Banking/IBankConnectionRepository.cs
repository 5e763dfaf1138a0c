/*
 * Declares asynchronous storage for BankConnection entities, with reads by provider, user ID,
 * Plaid item ID and status, and variants that load the LinkedAccounts collection.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Banking;

public interface IBankConnectionRepository
{
    Task<BankConnection?> GetByIdAsync(BankConnectionId id, CancellationToken ct = default);
    Task<IEnumerable<BankConnection>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(BankConnection entity, CancellationToken ct = default);
    Task UpdateAsync(BankConnection entity, CancellationToken ct = default);
    Task DeleteAsync(BankConnection entity, CancellationToken ct = default);
    Task<bool> ExistsAsync(BankConnectionId id, CancellationToken ct = default);
    /// <summary>
    /// BankConnection.IsActive is true only when Status is Active; a connection in Error or
    /// AuthenticationRequired is not Active, and RecordSyncFailure disables one after five
    /// consecutive failures.
    /// </summary>
    Task<IEnumerable<BankConnection>> GetActiveConnectionsAsync(CancellationToken ct = default);
    Task<IEnumerable<BankConnection>> GetByProviderAsync(BankProvider provider, CancellationToken ct = default);
    Task<IEnumerable<BankConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default);
    /// <summary>
    /// RecordSyncFailure with requiresReauth set is the shown path that puts a connection into
    /// AuthenticationRequired.
    /// </summary>
    Task<IEnumerable<BankConnection>> GetConnectionsRequiringAuthAsync(CancellationToken ct = default);
    Task<IEnumerable<BankConnection>> GetConnectionsWithExpiringTokensAsync(int daysUntilExpiration = 7, CancellationToken ct = default);
    /// <summary>
    /// ItemId is optional, set by the constructor or UpdateItemId, so a connection without one
    /// cannot be found here.
    /// </summary>
    Task<BankConnection?> GetByItemIdAsync(string itemId, CancellationToken ct = default);

    /// <summary>
    /// Gets a connection by ID with its LinkedAccounts collection loaded.
    /// </summary>
    Task<BankConnection?> GetWithLinkedAccountsAsync(BankConnectionId id, CancellationToken ct = default);

    /// <summary>
    /// Gets all active connections with their LinkedAccounts collections loaded.
    /// </summary>
    Task<IEnumerable<BankConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default);
}
