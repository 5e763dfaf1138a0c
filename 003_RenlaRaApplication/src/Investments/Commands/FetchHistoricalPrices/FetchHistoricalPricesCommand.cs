using MediatR;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.FetchHistoricalPrices;

/// <summary>
/// Command to fetch historical daily prices for one security and store them in price_history.
/// </summary>
public record FetchHistoricalPricesCommand : IRequest<FetchHistoricalPricesResult>
{
    /// <summary>
    /// The security to fetch history for.
    /// </summary>
    public required SecurityId SecurityId { get; init; }

    /// <summary>
    /// First date to fetch; null means five years back.
    /// </summary>
    public DateOnly? FromDate { get; init; }

    /// <summary>
    /// Crypto data source for this call; null lets the market data service choose.
    /// </summary>
    public CryptoHistoricalProvider? CryptoProvider { get; init; }
}

/// <summary>
/// Result of fetching historical prices.
/// </summary>
public record FetchHistoricalPricesResult
{
    public int ImportedCount { get; init; }
    public int SkippedCount { get; init; }
    public string Summary { get; init; } = string.Empty;
    public string? Error { get; init; }

    /// <summary>
    /// Success means no error was reported.
    /// </summary>
    public bool Success => Error is null;
}
