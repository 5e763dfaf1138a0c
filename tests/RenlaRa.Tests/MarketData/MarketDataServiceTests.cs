/*
 * Runs the market data service against a local HTTP server started in process from the
 * MarketDataServer assembly, with every provider base URL pointed at it. Expected prices are read
 * from prices.json in the test output directory rather than written into the tests. The tests
 * cover current stock and crypto quotes, crypto history when no CryptoCompare key is set, and how
 * unknown symbols are reported.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;
using RenlaRa.Infrastructure.MarketData;
using Xunit;

namespace RenlaRa.Tests.MarketData;

public sealed class MarketDataServiceTests
{
    /// <summary>
    /// Lazy starts the server once, on first use, and every test then awaits the same URL.
    /// </summary>
    private static readonly Lazy<Task<string>> Server = new(() => StandInServer.StartAsync("MarketDataServer"));

    /// <summary>
    /// Only the Alpha Vantage key is non-empty; the empty CryptoCompare key is what the Binance
    /// history test relies on.
    /// </summary>
    private sealed class Keys : IMarketDataSettingsProvider
    {
        public string GetAlphaVantageApiKey() => "local-key";
        public string GetCryptoCompareApiKey() => "";
        public string GetMoralisApiKey() => "";
        public string GetBlockchairApiKey() => "";
    }

    private static async Task<IMarketDataService> MarketDataAsync()
    {
        var url = await Server.Value;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["MarketData:AlphaVantageBaseUrl"] = $"{url}/query",
                ["MarketData:BinanceBaseUrls:0"] = $"{url}/",
                ["MarketData:CoinGeckoBaseUrl"] = $"{url}/api/v3/",
                ["MarketData:CryptoCompareBaseUrl"] = $"{url}/"
            })
            .Build();
        // Each call builds a fresh service provider, but all of them share the one server.
        return new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(configuration)
            .AddSingleton<IMarketDataSettingsProvider, Keys>()
            .AddMarketDataServices()
            .BuildServiceProvider()
            .GetRequiredService<IMarketDataService>();
    }

    /// <summary>The last close of a series in the stand-in's prices.json is today's price.</summary>
    private static decimal LastClose(string list, string symbol)
    {
        using var prices = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "prices.json")));
        // First throws if the symbol has no series; the last element of closes is taken as the
        // expected price.
        var series = prices.RootElement.GetProperty(list).EnumerateArray()
            .First(s => s.GetProperty("symbol").GetString() == symbol);
        var closes = series.GetProperty("closes");
        return closes[closes.GetArrayLength() - 1].GetDecimal();
    }

    [Fact]
    public async Task StockQuoteAndCryptoPrice_ComeFromTheConfiguredServer()
    {
        var service = await MarketDataAsync();
        var apple = Security.CreateStock("AAPL", "Apple Inc.");
        var bitcoin = Security.CreateCrypto("BTC", "Bitcoin");

        // Both securities go in one call, and each price is looked up by that security's Id.
        var result = await service.GetPricesAsync([apple, bitcoin]);

        Assert.Empty(result.Errors);
        Assert.Equal(LastClose("stocks", "AAPL"), result.Prices[apple.Id].Amount);
        Assert.Equal(LastClose("crypto", "BTC"), result.Prices[bitcoin.Id].Amount);
    }

    [Fact]
    public async Task CryptoHistory_WithoutCryptoCompareKey_ComesFromBinance()
    {
        var service = await MarketDataAsync();
        // Nine days back through today gives ten daily prices, the first dated from.
        var from = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-9);

        var result = await service.GetHistoricalPricesAsync(Security.CreateCrypto("ETH", "Ethereum"), from);

        Assert.True(result.Success, result.Error);
        Assert.Equal(10, result.Prices.Count);
        Assert.Equal(from, result.Prices[0].Date);
        Assert.Equal(LastClose("crypto", "ETH"), result.Prices[^1].Close);
    }

    [Fact]
    public async Task UnknownSymbol_IsReportedAsFailed_NotPriced()
    {
        var service = await MarketDataAsync();
        var unknownStock = Security.CreateStock("ZZZZ", "Nobody");

        var quotes = await service.GetPricesAsync([unknownStock]);
        var history = await service.GetHistoricalPricesAsync(Security.CreateCrypto("NOPE", "Nothing"),
            DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-5));

        Assert.Empty(quotes.Prices);
        // The stock's failure appears only in Errors, and no price entry is created for it.
        Assert.Equal(["ZZZZ (Alpha Vantage fetch failed)"], quotes.Errors);
        Assert.False(history.Success);
        Assert.Equal("No historical data returned for NOPE", history.Error);
    }
}
