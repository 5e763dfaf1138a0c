// A stand-in for CoinGecko.Net's client options, written from their callers: RenlaRa's
// CoinGeckoProvider sets ApiCredentials; BaseAddress is the setting that points the client at a
// server (127.0.0.1 in tests and local runs).
namespace CoinGecko.Net.Objects.Options;

public class CoinGeckoRestOptions
{
    /// <summary>
    /// The public CoinGecko API, used unless a setting gives another address.
    /// </summary>
    public const string PublicBaseAddress = "https://api.coingecko.com/api/v3/";

    /// <summary>
    /// The address the API paths are appended to, e.g. http://127.0.0.1:5080/api/v3/.
    /// </summary>
    public string BaseAddress { get; set; } = PublicBaseAddress;

    /// <summary>
    /// Sent with every request when set; without it the calls are anonymous.
    /// </summary>
    public CoinGeckoApiCredentials? ApiCredentials { get; set; }

    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(30);
}
