/*
 * Provides data access for broker connections. It declares the same six CRUD members as
 * IRepository itself instead of inheriting them. On top of those it adds filters for active
 * connections, provider and user, and loads that bring linked accounts along with the connections.
 */
namespace RenlaRa.Domain.Investments;

public interface IBrokerConnectionRepository
{
    Task<BrokerConnection?> GetByIdAsync(BrokerConnectionId id, CancellationToken ct = default);
    Task<IEnumerable<BrokerConnection>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(BrokerConnection entity, CancellationToken ct = default);
    Task UpdateAsync(BrokerConnection entity, CancellationToken ct = default);
    Task DeleteAsync(BrokerConnection entity, CancellationToken ct = default);
    Task<bool> ExistsAsync(BrokerConnectionId id, CancellationToken ct = default);

    Task<IEnumerable<BrokerConnection>> GetActiveConnectionsAsync(CancellationToken ct = default);
    Task<IEnumerable<BrokerConnection>> GetByProviderAsync(BrokerProvider provider, CancellationToken ct = default);
    Task<IEnumerable<BrokerConnection>> GetByUserIdAsync(string userId, CancellationToken ct = default);
    Task<BrokerConnection?> GetWithLinkedAccountsAsync(BrokerConnectionId id, CancellationToken ct = default);
    Task<IEnumerable<BrokerConnection>> GetActiveConnectionsWithAccountsAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns at most one connection, or null when none matches the provider.
    /// </summary>
    Task<BrokerConnection?> GetFirstByProviderAsync(BrokerProvider provider, CancellationToken ct = default);
}
