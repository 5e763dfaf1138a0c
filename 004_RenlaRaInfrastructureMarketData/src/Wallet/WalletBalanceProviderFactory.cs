/*
 * Indexes the injected providers by their Network property once, at construction, and answers
 * every lookup from that map. Two providers for the same network make ToDictionary throw, so
 * construction fails. GetProvider throws NotSupportedException for an unregistered network.
 * IsProviderAvailable lets callers check first.
 */
namespace RenlaRa.Infrastructure.MarketData.Wallet;

using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Domain.Investments;

/// <summary>
/// Factory that resolves the correct <see cref="IWalletBalanceProvider"/> by
/// <see cref="BlockchainNetwork"/>. Built from all registered providers.
/// </summary>
internal sealed class WalletBalanceProviderFactory : IWalletBalanceProviderFactory
{
    private readonly Dictionary<BlockchainNetwork, IWalletBalanceProvider> _providers;

    public WalletBalanceProviderFactory(IEnumerable<IWalletBalanceProvider> providers)
    {
        this._providers = providers.ToDictionary(p => p.Network);
    }

    public IWalletBalanceProvider GetProvider(BlockchainNetwork network)
    {
        if (this._providers.TryGetValue(network, out var provider))
            return provider;

        throw new NotSupportedException($"No wallet balance provider is registered for blockchain network '{network}'.");
    }

    public bool IsProviderAvailable(BlockchainNetwork network) =>
        this._providers.ContainsKey(network);

    /// <summary>
    /// Returns a new list copied from the keys, so callers cannot change the map through it.
    /// </summary>
    public IReadOnlyList<BlockchainNetwork> GetAvailableNetworks() =>
        this._providers.Keys.ToList();
}
