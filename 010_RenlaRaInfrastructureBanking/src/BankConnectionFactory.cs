using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Banking;

/// <summary>
///     Factory that returns the appropriate bank connection adapter based on provider type.
///     Supports both SimpleFin and Plaid providers.
/// </summary>
public class BankConnectionFactory : IBankConnectionFactory
{
    private readonly Dictionary<BankProvider, IBankConnectionAdapter> _adapters;
    private readonly BankProvider _defaultProvider;

    public BankConnectionFactory(
        IEnumerable<IBankConnectionAdapter> adapters)
    {
        // ToDictionary throws ArgumentException if two registered adapters report the same
        // Provider, so each provider may be registered at most once. With no adapters, the default
        // falls to default(BankProvider) and GetAdapter for it then throws.
        _adapters = adapters.ToDictionary(a => a.Provider);
        // Preference order is SimpleFin, then Plaid, then whichever key the dictionary yields
        // first; Manual or any other provider is only chosen when neither of the first two is
        // registered.
        _defaultProvider = _adapters.ContainsKey(BankProvider.SimpleFIN)
            ? BankProvider.SimpleFIN
            : _adapters.ContainsKey(BankProvider.Plaid)
                ? BankProvider.Plaid
                : _adapters.Keys.FirstOrDefault();
    }

    /// <summary>
    ///     The provider used when none is specified.
    /// </summary>
    public BankProvider DefaultProvider => _defaultProvider;

    /// <summary>
    ///     Get the adapter for a specific provider.
    /// </summary>
    public IBankConnectionAdapter GetAdapter(BankProvider provider)
    {
        if (_adapters.TryGetValue(provider, out var adapter))
        {
            return adapter;
        }

        // The message lists the registered keys so a misconfigured registration shows which
        // providers exist; with none registered the list is empty.
        throw new NotSupportedException(
            $"No banking adapter registered for provider: {provider}. " +
            $"Available providers: {string.Join(", ", _adapters.Keys)}");
    }

    /// <summary>
    ///     Get the link flow adapter for a provider (if it supports OAuth-like flow).
    ///     Returns null if provider doesn't support link flow.
    /// </summary>
    public ILinkFlowAdapter? GetLinkFlowAdapter(BankProvider provider)
    {
        // An adapter may implement ILinkFlowAdapter, ISetupTokenAdapter, both or neither; null
        // means either no adapter is registered or it lacks the capability, and callers cannot
        // tell which.
        if (_adapters.TryGetValue(provider, out var adapter) && adapter is ILinkFlowAdapter linkAdapter)
        {
            return linkAdapter;
        }

        return null;
    }

    /// <summary>
    ///     Get the setup token adapter for providers that use setup tokens.
    /// </summary>
    public ISetupTokenAdapter? GetSetupTokenAdapter(BankProvider provider)
    {
        if (_adapters.TryGetValue(provider, out var adapter) && adapter is ISetupTokenAdapter setupAdapter)
        {
            return setupAdapter;
        }

        return null;
    }

    /// <summary>
    ///     Get all registered provider types.
    /// </summary>
    public IEnumerable<BankProvider> GetAvailableProviders() => _adapters.Keys;

    /// <summary>
    ///     Get display information for a provider.
    /// </summary>
    public BankProviderInfo GetProviderInfo(BankProvider provider)
    {
        // These details are fixed per enum value and do not check registration, so
        // SupportsInvestments can be true here while no adapter is registered for the
        // provider.
        return provider switch
        {
            BankProvider.SimpleFIN => new BankProviderInfo(
                Provider: provider,
                DisplayName: "SimpleFin",
                Description: "Connect via SimpleFin Bridge - supports most US banks",
                RequiresBrowser: false,
                SupportsInvestments: false,
                SetupUrl: "https://beta-bridge.simplefin.org/"),
            BankProvider.Plaid => new BankProviderInfo(
                Provider: provider,
                DisplayName: "Plaid",
                Description: "Direct bank connection via Plaid (12,000+ institutions)",
                RequiresBrowser: true,
                SupportsInvestments: true,
                SetupUrl: null),
            BankProvider.Manual => new BankProviderInfo(
                Provider: provider,
                DisplayName: "Manual",
                Description: "Manual entry - no automatic sync",
                RequiresBrowser: false,
                SupportsInvestments: false,
                SetupUrl: null),
            _ => new BankProviderInfo(
                Provider: provider,
                DisplayName: provider.ToString(),
                Description: "Unknown provider",
                RequiresBrowser: false,
                SupportsInvestments: false,
                SetupUrl: null)
        };
    }
}
