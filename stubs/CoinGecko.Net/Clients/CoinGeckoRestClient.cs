// A stand-in for CoinGecko.Net's CoinGeckoRestClient, written from its caller: RenlaRa's
// CoinGeckoProvider creates one per price fetch, with or without credentials, calls Api and
// disposes it.
using CoinGecko.Net.Objects.Options;

namespace CoinGecko.Net.Clients;

public class CoinGeckoRestClient : IDisposable
{
    private readonly HttpClient _httpClient;

    public CoinGeckoRestClient()
        : this(null)
    {
    }

    public CoinGeckoRestClient(Action<CoinGeckoRestOptions>? optionsDelegate)
    {
        var options = new CoinGeckoRestOptions();
        optionsDelegate?.Invoke(options);

        var baseAddress = options.BaseAddress.EndsWith('/') ? options.BaseAddress : options.BaseAddress + "/";
        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(baseAddress),
            Timeout = options.RequestTimeout
        };
        _httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        if (options.ApiCredentials != null)
            _httpClient.DefaultRequestHeaders.Add(options.ApiCredentials.HeaderName, options.ApiCredentials.Key);

        Api = new CoinGeckoRestClientApi(_httpClient);
    }

    public CoinGeckoRestClientApi Api { get; }

    public void Dispose()
    {
        _httpClient.Dispose();
        GC.SuppressFinalize(this);
    }
}
