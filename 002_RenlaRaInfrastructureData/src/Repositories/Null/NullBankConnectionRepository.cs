/*
 * Implements IBankConnectionRepository with no backing store. Every lookup returns null or an
 * empty sequence, ExistsAsync answers false, and the add, update and delete calls hand back an
 * already completed task without reading the entity. Nothing is kept between calls, so the order
 * of calls does not matter. A connection passed to AddAsync is never found by a later lookup, and
 * callers see the same results as for an empty store.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullBankConnectionRepository : IBankConnectionRepository
{
    /// <summary>
    /// Gives null for any id, including one just passed to AddAsync, since the entity is discarded.
    /// </summary>
    public Task<BankConnection?> GetByIdAsync(BankConnectionId id, CancellationToken ct = default) => Task.FromResult<BankConnection?>(null);
    public Task<IEnumerable<BankConnection>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    public Task AddAsync(BankConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(BankConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(BankConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// False for every id, which matches GetByIdAsync never finding anything.
    /// </summary>
    public Task<bool> ExistsAsync(BankConnectionId id, CancellationToken ct = default) => Task.FromResult(false);
    public Task<IEnumerable<BankConnection>> GetActiveConnectionsAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    public Task<IEnumerable<BankConnection>> GetByProviderAsync(BankProvider provider, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    public Task<IEnumerable<BankConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    public Task<IEnumerable<BankConnection>> GetConnectionsRequiringAuthAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    /// <summary>
    /// daysUntilExpiration is not read, so 7, 0 or a negative value all give the same empty
    /// sequence.
    /// </summary>
    public Task<IEnumerable<BankConnection>> GetConnectionsWithExpiringTokensAsync(int daysUntilExpiration = 7, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
    /// <summary>
    /// itemId is not checked, so null or an empty string simply yield null rather than an
    /// exception.
    /// </summary>
    public Task<BankConnection?> GetByItemIdAsync(string itemId, CancellationToken ct = default) => Task.FromResult<BankConnection?>(null);
    public Task<BankConnection?> GetWithLinkedAccountsAsync(BankConnectionId id, CancellationToken ct = default) => Task.FromResult<BankConnection?>(null);
    public Task<IEnumerable<BankConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BankConnection>());
}
