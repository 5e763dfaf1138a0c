using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.FetchMarketPrices;

/// <summary>
/// Query to fetch current market prices for all active securities.
/// Returns a dictionary of SecurityId to current price.
/// </summary>
public record FetchMarketPricesQuery : IRequest<FetchMarketPricesResult>;

/// <summary>
/// Result of fetching market prices
/// </summary>
public record FetchMarketPricesResult
{
    /// <summary>
    /// Keyed by the raw Guid of the security id so callers need no domain id type.
    /// </summary>
    public Dictionary<Guid, decimal> Prices { get; init; } = [];
    public string Summary { get; init; } = string.Empty;
    /// <summary>
    /// Counts only securities that came back with a price, which can be fewer than the securities
    /// asked for.
    /// </summary>
    public int FetchedCount => Prices.Count;
}

/// <summary>
/// Handler that fetches current market prices for all active securities.
/// </summary>
public class FetchMarketPricesQueryHandler(
    ISecurityRepository securityRepository,
    IMarketDataService marketDataService,
    ILogger<FetchMarketPricesQueryHandler> logger)
    : IRequestHandler<FetchMarketPricesQuery, FetchMarketPricesResult>
{
    public async Task<FetchMarketPricesResult> Handle(
        FetchMarketPricesQuery request,
        CancellationToken cancellationToken)
    {
        var securities = await securityRepository.GetAllActiveAsync(cancellationToken);

        // Returns early so the market data service is never called with an empty list.
        if (securities.Count == 0)
        {
            return new FetchMarketPricesResult { Summary = "No active securities" };
        }

        logger.LogInformation("Fetching market prices for {Count} securities", securities.Count);

        var result = await marketDataService.GetPricesAsync(securities, cancellationToken);

        // Unwraps ids and money to plain values; the currency of each price is dropped here.
        var dict = result.Prices.ToDictionary(kvp => kvp.Key.Value, kvp => kvp.Value.Amount);

        logger.LogInformation("Market price fetch complete: {Summary}", result.Summary);

        return new FetchMarketPricesResult
        {
            Prices = dict,
            Summary = result.Summary
        };
    }
}
