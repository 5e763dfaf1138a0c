// A stand-in for CoinGecko.Net's CoinGeckoRestClient, written from its caller: RenlaRa's
// CoinGeckoProvider creates one per price fetch, with or without credentials, calls Api and
// disposes it.
using CoinGecko.Net.Objects.Options;

namespace CoinGecko.Net.Clients;

public class CoinGeckoRestClient : IDisposable
{
    private static Action<CoinGeckoRestOptions>? _defaultOptions;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Sets the options every client created afterwards starts from, before its own delegate runs;
    /// this is where a program applies its setting for the base address.
    /// </summary>
    public static void SetDefaultOptions(Action<CoinGeckoRestOptions> optionsDelegate)
    {
        _defaultOptions = optionsDelegate;
    }

    public CoinGeckoRestClient()
        : this(null)
    {
    }

    public CoinGeckoRestClient(Action<CoinGeckoRestOptions>? optionsDelegate)
    {
        var options = new CoinGeckoRestOptions();
        _defaultOptions?.Invoke(options);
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
