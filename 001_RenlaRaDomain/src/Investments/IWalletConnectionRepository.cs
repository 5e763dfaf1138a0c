using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Repository interface for wallet connection entities.
/// </summary>
public interface IWalletConnectionRepository : IRepository<WalletConnection, WalletConnectionId>
{
    /// <summary>
    /// Gets all enabled wallet connections.
    /// </summary>
    Task<IEnumerable<WalletConnection>> GetEnabledAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets a wallet connection by address and blockchain network.
    /// </summary>
    Task<WalletConnection?> GetByAddressAndChainAsync(
        string address,
        BlockchainNetwork chain,
        CancellationToken ct = default);
}
