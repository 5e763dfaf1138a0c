namespace CoinGecko.Net.Objects.Models;

/// <summary>
/// Exchange rate with BTC
/// </summary>
public record CoinGeckoExchangeRate
{
    /// <summary>
    /// Name of the rate
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyNameAttribute("name")]
    public string Name { get; set; }
    /// <summary>
    /// The unit name of the value
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyNameAttribute("unit")]
    public string Unit { get; set; }
    /// <summary>
    /// The amount of the rate
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyNameAttribute("value")]
    public decimal? Value { get; set; }
    /// <summary>
    /// The type of value
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyNameAttribute("type")]
    public string Type { get; set; }
}
