using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Services;

/// <summary>
/// Service for fetching market data from external APIs.
/// </summary>
public interface IMarketDataService
{
    /// <summary>
    /// Fetches current prices for securities.
    /// </summary>
    /// <param name="securities">Securities to get prices for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Market data result with prices and failures.</returns>
    Task<MarketDataResult> GetPricesAsync(
        IReadOnlyList<Security> securities,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches historical daily prices for a single security from a given date to today.
    /// </summary>
    /// <param name="security">Security to fetch history for.</param>
    /// <param name="fromDate">First date to include (inclusive).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="cryptoProvider">
    /// Override the crypto routing for this single call.
    /// <c>null</c> = use the resolver (Moralis for tokens with CoinCap ID,
    /// Blockchair for native chains); explicit values force a specific provider.
    /// </param>
    Task<HistoricalDataResult> GetHistoricalPricesAsync(
        Security security,
        DateOnly fromDate,
        CancellationToken cancellationToken = default,
        CryptoHistoricalProvider? cryptoProvider = null);
}
