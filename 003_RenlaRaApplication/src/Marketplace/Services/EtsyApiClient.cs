/*
 * Implements the marketplace API client for the Etsy platform without contacting any remote
 * service. Credential checks only test for a non-blank string, and settlement fetches log the
 * requested range and return an empty list. The connection status always reports disconnected,
 * with a message pointing to CSV import.
 */
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Etsy API client — stub for future implementation.
/// </summary>
public class EtsyApiClient : RenlaRa.Application.Marketplace.Interfaces.IMarketplaceApiClient
{
    private readonly ILogger<EtsyApiClient> _logger;

    public EtsyApiClient(ILogger<EtsyApiClient> logger)
    {
        _logger = logger;
    }

    public RenlaRa.Domain.Marketplace.MarketplacePlatform Platform => RenlaRa.Domain.Marketplace.MarketplacePlatform.Etsy;

    public Task<bool> ValidateCredentialsAsync(string credentials, CancellationToken ct = default)
    {
        _logger.LogInformation("Etsy API credential validation not yet implemented");
        // Any non-blank string counts as valid, and nothing is sent anywhere.
        return Task.FromResult(!string.IsNullOrWhiteSpace(credentials));
    }

    public Task<IReadOnlyList<RenlaRa.Application.Marketplace.Interfaces.ParsedSettlement>> FetchSettlementsAsync(
        DateOnly from, DateOnly to, CancellationToken ct = default)
    {
        _logger.LogInformation("Etsy API settlement fetch not yet implemented (range: {From} to {To})", from, to);
        // Always empty, so callers get no settlements from this client whatever the date range.
        return Task.FromResult<IReadOnlyList<RenlaRa.Application.Marketplace.Interfaces.ParsedSettlement>>([]);
    }

    public Task<RenlaRa.Application.Marketplace.Interfaces.MarketplaceConnectionStatus> GetConnectionStatusAsync(CancellationToken ct = default)
    {
        return Task.FromResult(new RenlaRa.Application.Marketplace.Interfaces.MarketplaceConnectionStatus(
            IsConnected: false,
            ErrorMessage: "Etsy API integration not yet implemented. Use CSV import."));
    }
}
