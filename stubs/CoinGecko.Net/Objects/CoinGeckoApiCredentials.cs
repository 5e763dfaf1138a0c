// A stand-in for CoinGecko.Net's CoinGeckoApiCredentials, written from its caller: RenlaRa's
// CoinGeckoProvider builds it from the user's key and true for a demo key.
namespace CoinGecko.Net.Objects;

/// <summary>
/// An API key and its kind. CoinGecko takes a demo key in the x-cg-demo-api-key header and a paid
/// key in x-cg-pro-api-key.
/// </summary>
public class CoinGeckoApiCredentials
{
    public CoinGeckoApiCredentials(string key, bool demoKey)
    {
        Key = key;
        DemoKey = demoKey;
    }

    public string Key { get; }

    public bool DemoKey { get; }

    internal string HeaderName => DemoKey ? "x-cg-demo-api-key" : "x-cg-pro-api-key";
}
