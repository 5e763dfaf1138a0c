using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Interfaces;

/// <summary>
/// Client for fetching data from marketplace platform APIs.
/// </summary>
public interface IMarketplaceApiClient
{
    /// <summary>
    /// The platform this client handles.
    /// </summary>
    MarketplacePlatform Platform { get; }

    /// <summary>
    /// Validates stored credentials by making a test API call.
    /// </summary>
    /// <param name="credentials">Encrypted or raw credentials JSON.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if credentials are valid.</returns>
    Task<bool> ValidateCredentialsAsync(string credentials, CancellationToken ct = default);

    /// <summary>
    /// Fetches settlement transaction data for a date range.
    /// </summary>
    /// <param name="from">Start date (inclusive).</param>
    /// <param name="to">End date (inclusive).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Parsed settlements in the requested period.</returns>
    Task<IReadOnlyList<ParsedSettlement>> FetchSettlementsAsync(
        DateOnly from,
        DateOnly to,
        CancellationToken ct = default);

    /// <summary>
    /// Gets the current connection status and sync health.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Connection status information.</returns>
    Task<MarketplaceConnectionStatus> GetConnectionStatusAsync(CancellationToken ct = default);
}
