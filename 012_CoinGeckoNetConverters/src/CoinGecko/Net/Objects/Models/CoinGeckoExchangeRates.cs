namespace CoinGecko.Net.Objects.Models;

/// <summary>
/// Exchange rates
/// </summary>
public record CoinGeckoExchangeRates
{
    /// <summary>
    /// Amounts of ratess
    /// </summary>
    public CoinGeckoExchangeRate[]? Rates { get; set; }
}
