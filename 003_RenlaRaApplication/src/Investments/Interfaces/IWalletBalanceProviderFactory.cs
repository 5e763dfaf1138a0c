using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Interfaces;

/// <summary>
/// Factory for retrieving wallet balance provider implementations by blockchain network.
/// </summary>
public interface IWalletBalanceProviderFactory
{
    /// <summary>
    /// Gets the native-coin provider for a specific blockchain network. Returns null if unsupported.
    /// </summary>
    /// <param name="network">The blockchain network.</param>
    IWalletBalanceProvider? GetProvider(BlockchainNetwork network);

    /// <summary>
    /// Checks whether a provider is available for the specified network.
    /// </summary>
    /// <param name="network">The blockchain network.</param>
    bool IsProviderAvailable(BlockchainNetwork network);

    /// <summary>
    /// Gets all blockchain networks that have registered providers.
    /// </summary>
    IReadOnlyList<BlockchainNetwork> GetAvailableNetworks();
}
