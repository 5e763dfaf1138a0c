/*
 * Fills the marketplace API client contract for eBay without calling any remote service.
 * Credential checks look only at whether the string is blank, fetches log the date range and
 * return no settlements, and the status always reports not connected, pointing the user to CSV
 * import.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class EbayApiClient : IMarketplaceApiClient
{
    private readonly ILogger<EbayApiClient> _logger;

    public EbayApiClient(ILogger<EbayApiClient> logger)
    {
        _logger = logger;
    }

    public MarketplacePlatform Platform => MarketplacePlatform.EBay;

    public Task<bool> ValidateCredentialsAsync(string credentials, CancellationToken ct = default)
    {
        _logger.LogInformation("eBay API credential validation not yet implemented");
        // Any non-blank string passes, and its content is never inspected.
        return Task.FromResult(!string.IsNullOrWhiteSpace(credentials));
    }

    public Task<IReadOnlyList<ParsedSettlement>> FetchSettlementsAsync(DateOnly from, DateOnly to, CancellationToken ct = default)
    {
        _logger.LogInformation("eBay API settlement fetch not yet implemented (range: {From} to {To})", from, to);
        // The range is only logged; no order check between from and to is made.
        return Task.FromResult<IReadOnlyList<ParsedSettlement>>([]);
    }

    public Task<MarketplaceConnectionStatus> GetConnectionStatusAsync(CancellationToken ct = default)
    {
        // The status is fixed and does not depend on any credentials passed earlier.
        return Task.FromResult(new MarketplaceConnectionStatus(
            IsConnected: false,
            ErrorMessage: "eBay API integration not yet implemented. Use CSV import."));
    }
}
