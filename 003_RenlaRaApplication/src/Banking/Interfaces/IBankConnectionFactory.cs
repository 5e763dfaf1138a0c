using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Factory for creating bank connection adapters based on the provider type.
/// Allows runtime selection of banking aggregator (SimpleFIN, etc.)
/// </summary>
public interface IBankConnectionFactory
{
    /// <summary>
    /// Get the adapter for a specific banking provider.
    /// Returns SimpleFIN adapter by default.
    /// </summary>
    IBankConnectionAdapter GetAdapter(BankProvider provider);

    /// <summary>
    /// Get the adapter as a link flow adapter (SimpleFIN-based OAuth flow).
    /// </summary>
    ILinkFlowAdapter GetLinkFlowAdapter(BankProvider provider);

    /// <summary>
    /// Get the adapter as a setup token adapter (SimpleFIN Access URL flow).
    /// </summary>
    ISetupTokenAdapter GetSetupTokenAdapter(BankProvider provider);

    /// <summary>
    /// Get list of all available providers.
    /// </summary>
    IEnumerable<BankProvider> GetAvailableProviders();

    /// <summary>
    /// Get the default provider (SimpleFIN).
    /// </summary>
    BankProvider DefaultProvider { get; }

    /// <summary>
    /// Get provider capabilities and info (pricing, docs URLs, etc.)
    /// </summary>
    BankProviderInfo GetProviderInfo(BankProvider provider);
}
