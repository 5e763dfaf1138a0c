/*
 * Downloads daily USD candles for one coin from the CryptoCompare histoday endpoint. It walks
 * backwards from now in pages until the span since the start date is covered. Each request is
 * built from the previous page's oldest timestamp, so pages must be fetched strictly in order. Any
 * HTTP failure, error payload or unexpected shape ends paging but keeps the rows already gathered,
 * which are then deduplicated by date and sorted ascending. Exceptions and cancellation are logged
 * and swallowed, so the caller gets a list back, possibly empty.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Infrastructure.MarketData.CryptoCompare;

/// <summary>
/// Reads historical daily OHLCV (Open-High-Low-Close-Volume) price data
/// from the CryptoCompare API.
/// </summary>
internal class CryptoCompareProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CryptoCompareProvider> _logger;

    // CryptoCompare's max is 2000 days per request
    private const int MaxPerRequest = 2000;

    public CryptoCompareProvider(HttpClient httpClient, ILogger<CryptoCompareProvider> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Fetches historical daily prices for a symbol from <paramref name="fromDate"/> to now.
    /// Paginates automatically for long ranges (2000 days per request).
    /// </summary>
    public async Task<List<HistoricalPricePointDto>> GetHistoricalPricesAsync(
        string symbol,
        DateOnly fromDate,
        string apiKey,
        CancellationToken cancellationToken)
    {
        var result = new List<HistoricalPricePointDto>();

        if (string.IsNullOrWhiteSpace(symbol) || string.IsNullOrWhiteSpace(apiKey))
            return result;

        var upperSymbol = symbol.ToUpperInvariant();

        try
        {
            // Counts whole days from the start date's midnight UTC to now, truncated: a start ten
            // days back, fetched at noon, gives 10.5 and becomes 10. A start of today or later
            // gives zero or less, which the next line raises to 1 so one page is still requested.
            var totalDays = (int)(DateTime.UtcNow - fromDate.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc)).TotalDays;
            if (totalDays < 1) totalDays = 1;

            // toTs is the latest timestamp to fetch (as Unix seconds). Start at "now" and go back.
            long? toTs = null;
            // Counts the days requested so far (each page's limit), not the rows kept, and ends
            // the loop once it reaches totalDays.
            var collected = 0;

            while (collected < totalDays)
            {
                // Only the last page is short: for 4500 days the limits are 2000, 2000, then 500.
                var limit = Math.Min(MaxPerRequest, totalDays - collected);
                var url = $"data/v2/histoday?fsym={Uri.EscapeDataString(upperSymbol)}&tsym=USD&limit={limit}";
                // The first page has no toTs, so the API ends at the current time. Later pages end
                // one second before the oldest kept row of the page before.
                if (toTs.HasValue)
                    url += $"&toTs={toTs.Value}";
                url += $"&api_key={Uri.EscapeDataString(apiKey)}";

                var response = await _httpClient.GetAsync(url, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning("CryptoCompare histoday returned {StatusCode} for {Symbol}", response.StatusCode, symbol);
                    break;
                }

                var json = await response.Content.ReadAsStringAsync(cancellationToken);
                using var doc = JsonDocument.Parse(json);

                // A success status can still carry a body whose Response field is Error; it ends
                // paging like a failed request.
                if (doc.RootElement.TryGetProperty("Response", out var respElement) && respElement.GetString() == "Error")
                {
                    var msg = doc.RootElement.TryGetProperty("Message", out var m) ? m.GetString() : "Unknown error";
                    _logger.LogWarning("CryptoCompare error for {Symbol}: {Message}", symbol, msg);
                    break;
                }

                if (!doc.RootElement.TryGetProperty("Data", out var dataObj) ||
                    !dataObj.TryGetProperty("Data", out var dataArray))
                {
                    _logger.LogWarning("CryptoCompare: unexpected response structure for {Symbol}", symbol);
                    break;
                }

                var prices = new List<HistoricalPricePointDto>();
                // Stays at long.MaxValue if no row is kept. It is updated before the zero-price
                // check, so all-zero rows still move the next page's end back.
                long earliestTime = long.MaxValue;

                foreach (var item in dataArray.EnumerateArray())
                {
                    var timeSeconds = item.GetProperty("time").GetInt64();
                    var date = DateOnly.FromDateTime(
                        System.DateTimeOffset.FromUnixTimeSeconds(timeSeconds).UtcDateTime);

                    // Rows older than the start date are skipped and left out of earliestTime.
                    if (date < fromDate) continue;
                    if (timeSeconds < earliestTime) earliestTime = timeSeconds;

                    var open = item.GetProperty("open").GetDecimal();
                    var high = item.GetProperty("high").GetDecimal();
                    var low = item.GetProperty("low").GetDecimal();
                    var close = item.GetProperty("close").GetDecimal();
                    // Volume is the volumeto field, truncated toward zero into a long.
                    var volume = (long)item.GetProperty("volumeto").GetDecimal();

                    if (open == 0 && high == 0 && low == 0 && close == 0) continue;

                    prices.Add(new HistoricalPricePointDto(date, open, high, low, close, volume));
                }

                if (prices.Count == 0) break;

                result.AddRange(prices);
                // Adds the requested limit rather than prices.Count, so filtered rows still count
                // toward totalDays.
                collected += limit;

                // Next page: go back before the earliest timestamp we fetched
                toTs = earliestTime - 1;

                // If the API returned fewer than limit, assume we've exhausted the data
                if (dataArray.GetArrayLength() < limit) break;
            }

            // Deduplicate and sort
            result = result
                .GroupBy(p => p.Date)
                .Select(g => g.First())
                .OrderBy(p => p.Date)
                .ToList();

            _logger.LogInformation("CryptoCompare: fetched {Count} historical daily records for {Symbol}", result.Count, symbol);
        }
        catch (OperationCanceledException)
        {
            // The rows gathered before cancellation or failure are returned without deduplication
            // or sorting.
            _logger.LogDebug("CryptoCompare historical fetch was cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CryptoCompare historical fetch failed for {Symbol}", symbol);
        }

        return result;
    }
}
