using System.Text.Json.Serialization;

namespace CoinGecko.Net.Objects.Models;

/// <summary>
/// Exchange rates
/// </summary>
public record CoinGeckoExchangeRates
{
    /// <summary>
    /// Amounts of ratess
    /// </summary>
    [JsonPropertyName("rates")]
    public CoinGeckoExchangeRate[]? Rates { get; set; }
}
