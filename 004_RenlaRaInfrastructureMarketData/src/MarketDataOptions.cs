namespace RenlaRa.Infrastructure.MarketData;

/// <summary>
/// Addresses of the market data services, bound from the "MarketData" configuration section.
/// Each defaults to the service's public host.
/// </summary>
public class MarketDataOptions
{
    public const string SectionName = "MarketData";

    public string AlphaVantageBaseUrl { get; set; } = "https://www.alphavantage.co/query";

    /// <summary>
    /// Tried in turn; unset means api.binance.com, then api.binance.us.
    /// </summary>
    public string[]? BinanceBaseUrls { get; set; }

    public string CoinGeckoBaseUrl { get; set; } = "https://api.coingecko.com/api/v3/";

    /// <summary>Keep the trailing slash, so relative request paths are appended.</summary>
    public string CryptoCompareBaseUrl { get; set; } = "https://min-api.cryptocompare.com/";

    /// <summary>Bitcoin address balances (BitcoinWalletProvider); no trailing slash.</summary>
    public string BlockstreamBaseUrl { get; set; } = "https://blockstream.info/api";
}
