/*
 * Downloads daily candles for a crypto symbol quoted against USDT from the Binance klines
 * endpoint, trying each configured base URL in turn. For one endpoint it pages forward from
 * fromDate in blocks of up to 1000 candles. Paging stops at a short or empty page or when the
 * current time is reached. The first endpoint that yields data without an HTTP error wins. An HTTP
 * error status or an exception moves on to the next endpoint, but a clean, empty answer ends the
 * search.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Infrastructure.MarketData.Binance;

internal class BinanceProvider
{
    /// <summary>
    /// Used when configuration supplies no list: the first host is tried first and the second
    /// serves as the fallback.
    /// </summary>
    private static readonly string[] DefaultBaseUrls = ["https://api.binance.com/", "https://api.binance.us/"];
    private readonly string[] BaseUrls;

    private readonly HttpClient _httpClient;
    private readonly ILogger<BinanceProvider> _logger;
    /// <summary>
    /// The page size asked for on each request; a page shorter than this marks the end of the data.
    /// </summary>
    private const int MaxCandlesPerRequest = 1000;

    public BinanceProvider(HttpClient httpClient, ILogger<BinanceProvider> logger, IOptions<MarketDataOptions> options)
    {
        _httpClient = httpClient;
        BaseUrls = options.Value.BinanceBaseUrls ?? DefaultBaseUrls;
        _logger = logger;
    }

    public async Task<List<HistoricalPricePointDto>> GetHistoricalPricesAsync(
        string symbol,
        DateOnly fromDate,
        CancellationToken cancellationToken)
    {
        var allResults = new List<HistoricalPricePointDto>();

        if (string.IsNullOrWhiteSpace(symbol))
            return allResults;

        // Symbols are upper-cased and given the USDT suffix, so "btc" becomes the pair BTCUSDT.
        var tradingPair = $"{symbol.ToUpperInvariant()}USDT";

        foreach (var baseUrl in BaseUrls)
        {
            // Clears rows left from a previous endpoint, so results from different hosts are not
            // mixed.
            allResults.Clear();
            try
            {
                // Midnight UTC of fromDate in Unix milliseconds; for example, 2024-01-01 gives
                // 1704067200000.
                var startTime = new DateTimeOffset(fromDate.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeMilliseconds();
                var currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var hadError = false;

                while (startTime < currentTime)
                {
                    var url = $"{baseUrl}api/v3/klines?symbol={tradingPair}&interval=1d&startTime={startTime}&limit={MaxCandlesPerRequest}";

                    var response = await _httpClient.GetAsync(url, cancellationToken);
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.LogWarning("Binance klines returned {StatusCode} for {Pair} at {BaseUrl}", response.StatusCode, tradingPair, baseUrl);
                        hadError = true;
                        break;
                    }

                    var content = await response.Content.ReadAsStringAsync(cancellationToken);
                    using var doc = JsonDocument.Parse(content);
                    var root = doc.RootElement;

                    // An empty array means there are no candles from startTime onward.
                    if (root.GetArrayLength() == 0)
                        break;

                    foreach (var candle in root.EnumerateArray())
                    {
                        // Each candle is a JSON array: index 0 is the open time in milliseconds,
                        // and indexes 1 to 5 are open, high, low, close and volume as strings.
                        var openTimeMs = candle[0].GetInt64();
                        var candleDate = DateTimeOffset.FromUnixTimeMilliseconds(openTimeMs).UtcDateTime;
                        var date = DateOnly.FromDateTime(candleDate);

                        if (date < fromDate)
                            continue;

                        var open = decimal.Parse(candle[1].GetString(), CultureInfo.InvariantCulture);
                        var high = decimal.Parse(candle[2].GetString(), CultureInfo.InvariantCulture);
                        var low = decimal.Parse(candle[3].GetString(), CultureInfo.InvariantCulture);
                        var close = decimal.Parse(candle[4].GetString(), CultureInfo.InvariantCulture);
                        // The cast to long drops any fractional volume, so 1234.56 becomes 1234.
                        var volume = (long)decimal.Parse(candle[5].GetString(), CultureInfo.InvariantCulture);

                        allResults.Add(new HistoricalPricePointDto(date, open, high, low, close, volume));
                    }

                    var lastCandle = root[root.GetArrayLength() - 1];
                    var lastOpenTime = lastCandle[0].GetInt64();
                    // The next page starts one day after the last candle's open time. With
                    // fromDate 2020-01-01, a full page of 1000 candles ends on 2022-09-26, so the
                    // next request starts at 2022-09-27.
                    startTime = lastOpenTime + 86400000L;

                    if (root.GetArrayLength() < MaxCandlesPerRequest)
                        break;
                }

                // Success counts only when paging finished without an HTTP error and produced
                // rows.
                if (!hadError && allResults.Count > 0)
                {
                    _logger.LogInformation("Binance: fetched {Count} historical daily records for {Pair} from {BaseUrl}", allResults.Count, tradingPair, baseUrl);
                    return allResults;
                }

                if (hadError)
                {
                    _logger.LogDebug("Binance {BaseUrl} failed for {Pair}, trying next endpoint", baseUrl, tradingPair);
                    continue;
                }

                // Reached when the endpoint answered cleanly but had no candles; the pair is
                // treated as having no data and other endpoints are not tried.
                break;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only cancellation requested through the token ends the method here. An HTTP
                // timeout without it falls through to the general catch, and the next endpoint is
                // tried.
                _logger.LogDebug("Binance historical fetch was cancelled");
                return allResults;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Binance {BaseUrl} failed for {Symbol}, trying next endpoint", baseUrl, symbol);
            }
        }

        _logger.LogInformation("Binance: fetched {Count} historical daily records for {Pair}", allResults.Count, tradingPair);
        return allResults;
    }
}
