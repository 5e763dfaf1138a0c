/*
 * Fulfils the marketplace API client contract for Shopify without any network calls. Credential
 * checks only test for non-blank input, settlement fetches always return an empty list, and the
 * connection status always reports disconnected with a message pointing to CSV import.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Stub implementation of <see cref="IMarketplaceApiClient"/> for Shopify Payments.
/// </summary>
public class ShopifyApiClient : IMarketplaceApiClient
{
    private readonly ILogger<ShopifyApiClient> _logger;

    public ShopifyApiClient(ILogger<ShopifyApiClient> logger) => _logger = logger;

    public MarketplacePlatform Platform => MarketplacePlatform.Shopify;

    public Task<bool> ValidateCredentialsAsync(string credentials, CancellationToken ct = default)
    {
        _logger.LogInformation("Shopify API credential validation not yet implemented");
        // Accepts any non-empty credentials
        return Task.FromResult(!string.IsNullOrWhiteSpace(credentials));
    }

    /// <summary>
    /// The date range is only logged. The result is an empty array, so callers receive zero
    /// settlements for any range.
    /// </summary>
    public Task<IReadOnlyList<ParsedSettlement>> FetchSettlementsAsync(
        DateOnly from, DateOnly to, CancellationToken ct = default)
    {
        _logger.LogInformation("Shopify API settlement fetch not yet implemented (range: {From} to {To})", from, to);
        return Task.FromResult<IReadOnlyList<ParsedSettlement>>(Array.Empty<ParsedSettlement>());
    }

    public Task<MarketplaceConnectionStatus> GetConnectionStatusAsync(CancellationToken ct = default)
    {
        return Task.FromResult(new MarketplaceConnectionStatus(
            IsConnected: false,
            ErrorMessage: "Shopify API integration not yet implemented. Use CSV import."));
    }
}
