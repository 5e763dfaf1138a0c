/*
 * Implements IBrokerConnectionRepository as a store that holds nothing. Queries return null for
 * single results and an empty sequence for collections. ExistsAsync is false, and writes complete
 * at once without touching their argument. With no shared state, a connection added and then
 * requested by id or provider is still reported missing, so callers must handle the not-found
 * path.
 */
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullBrokerConnectionRepository : IBrokerConnectionRepository
{
    /// <summary>
    /// Null for any id, even one just added.
    /// </summary>
    public Task<BrokerConnection?> GetByIdAsync(BrokerConnectionId id, CancellationToken ct = default) => Task.FromResult<BrokerConnection?>(null);
    public Task<IEnumerable<BrokerConnection>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BrokerConnection>());
    public Task AddAsync(BrokerConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(BrokerConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(BrokerConnection entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<bool> ExistsAsync(BrokerConnectionId id, CancellationToken ct = default) => Task.FromResult(false);
    public Task<IEnumerable<BrokerConnection>> GetActiveConnectionsAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BrokerConnection>());
    public Task<IEnumerable<BrokerConnection>> GetByProviderAsync(BrokerProvider provider, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BrokerConnection>());
    public Task<IEnumerable<BrokerConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BrokerConnection>());
    /// <summary>
    /// Returns null, not a connection with an empty account list.
    /// </summary>
    public Task<BrokerConnection?> GetWithLinkedAccountsAsync(BrokerConnectionId id, CancellationToken ct = default) => Task.FromResult<BrokerConnection?>(null);
    public Task<IEnumerable<BrokerConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<BrokerConnection>());
    /// <summary>
    /// Null for every provider, so a caller taking the first match always gets nothing.
    /// </summary>
    public Task<BrokerConnection?> GetFirstByProviderAsync(BrokerProvider provider, CancellationToken ct = default) => Task.FromResult<BrokerConnection?>(null);
}
