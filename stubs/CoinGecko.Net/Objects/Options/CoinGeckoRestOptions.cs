// A stand-in for CoinGecko.Net's client options, written from their callers: RenlaRa's
// CoinGeckoProvider sets ApiCredentials and BaseAddress (from MarketData:CoinGeckoBaseUrl). A client
// created without a BaseAddress takes the environment variable COINGECKO_BASE_URL when set, else
// the public API.
namespace CoinGecko.Net.Objects.Options;

public class CoinGeckoRestOptions
{
    /// <summary>
    /// The public CoinGecko API, used unless a setting gives another address.
    /// </summary>
    public const string PublicBaseAddress = "https://api.coingecko.com/api/v3/";

    public const string BaseAddressVariable = "COINGECKO_BASE_URL";

    /// <summary>
    /// The address the API paths are appended to, e.g. http://127.0.0.1:5183/api/v3/.
    /// </summary>
    public string BaseAddress { get; set; } =
        Environment.GetEnvironmentVariable(BaseAddressVariable) is { Length: > 0 } configured ? configured : PublicBaseAddress;

    /// <summary>
    /// Sent with every request when set; without it the calls are anonymous.
    /// </summary>
    public CoinGeckoApiCredentials? ApiCredentials { get; set; }

    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(30);
}
