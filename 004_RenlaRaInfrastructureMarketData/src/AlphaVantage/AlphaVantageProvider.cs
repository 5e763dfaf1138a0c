/*
 * Fetches stock and ETF prices from Alpha Vantage over HTTP. GetPricesAsync asks for one latest
 * quote per security, one after another, and collects the positive USD prices by security ID.
 * GetHistoricalPricesAsync downloads one symbol's full daily series and returns the bars on or
 * after a start date, oldest first. Both methods build their query URLs from the configured base
 * URL and take the API key on each call. Failures inside the request work, non-success status
 * codes and rate-limit replies are logged and produce a partial or empty result. TryParseDecimal
 * is the shared helper that reads one numeric string field from a daily bar.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.AlphaVantage;

internal class AlphaVantageProvider
{
    private readonly string BaseUrl;
    /// <summary>
    /// Pause between quote requests when more than one security is fetched. The delay also follows
    /// the last request, so a batch of 4 securities adds roughly 6 seconds.
    /// </summary>
    private const int ThrottleDelayMs = 1500;

    private readonly HttpClient _httpClient;
    private readonly ILogger<AlphaVantageProvider> _logger;

    public AlphaVantageProvider(HttpClient httpClient, ILogger<AlphaVantageProvider> logger, IOptions<MarketDataOptions> options)
    {
        _httpClient = httpClient;
        BaseUrl = options.Value.AlphaVantageBaseUrl;
        _logger = logger;
    }

    public async Task<Dictionary<SecurityId, Money>> GetPricesAsync(
        IReadOnlyList<Security> securities,
        string apiKey,
        CancellationToken cancellationToken)
    {
        var result = new Dictionary<SecurityId, Money>();
        // With nothing to fetch or no key, an empty dictionary is returned without any HTTP call.
        if (securities.Count == 0 || string.IsNullOrWhiteSpace(apiKey))
            return result;

        foreach (var security in securities)
        {
            // Cancellation between securities stops the batch but keeps the prices already
            // collected.
            if (cancellationToken.IsCancellationRequested)
                break;

            // Securities without a symbol are skipped and get no entry.
            if (string.IsNullOrWhiteSpace(security.Symbol))
                continue;

            try
            {
                var url = $"{BaseUrl}?function=GLOBAL_QUOTE&symbol={Uri.EscapeDataString(security.Symbol)}&apikey={apiKey}";

                var response = await _httpClient.GetAsync(url, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning("Alpha Vantage returned {StatusCode} for {Symbol}", response.StatusCode, security.Symbol);
                    continue;
                }

                var content = await response.Content.ReadAsStringAsync(cancellationToken);

                // The reply can carry a success status with a text notice instead of a quote.
                // Finding that text ends the whole batch rather than skipping one security, so no
                // further calls are made while the limit is in effect.
                if (content.Contains("Thank you for using Alpha Vantage") || content.Contains("API call frequency"))
                {
                    _logger.LogWarning("Alpha Vantage rate limit reached after {Count} calls", result.Count);
                    break;
                }

                using var doc = JsonDocument.Parse(content);
                var root = doc.RootElement;

                // A price is stored only when the quote object and its price field exist, the
                // invariant-culture decimal parse succeeds and the value is above zero. A missing
                // quote or a price of 0 leaves the security out.
                if (root.TryGetProperty("Global Quote", out var quote) &&
                    quote.TryGetProperty("05. price", out var priceProp) &&
                    decimal.TryParse(priceProp.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var price) &&
                    price > 0m)
                {
                    result[security.Id] = new Money(price, Currency.USD);
                }

                // This delay runs only after a response has been parsed, and a request for a
                // single security skips it.
                if (securities.Count > 1)
                    await Task.Delay(ThrottleDelayMs, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException, whether it comes from the token or from the HTTP
                // client, ends the loop and the partial dictionary is returned.
                break;
            }
            catch (Exception ex)
            {
                // Other errors, such as malformed JSON, are logged and the loop moves on to the
                // next security.
                _logger.LogError(ex, "Alpha Vantage price fetch failed for {Symbol}", security.Symbol);
            }
        }

        _logger.LogInformation("Alpha Vantage: fetched {Count}/{Total} stock/ETF prices", result.Count, securities.Count);
        return result;
    }

    public async Task<List<HistoricalPricePointDto>> GetHistoricalPricesAsync(
        string symbol,
        DateOnly fromDate,
        string apiKey,
        CancellationToken cancellationToken)
    {
        var result = new List<HistoricalPricePointDto>();
        if (string.IsNullOrWhiteSpace(symbol) || string.IsNullOrWhiteSpace(apiKey))
            return result;

        try
        {
            // outputsize=full asks for the whole daily history; the trimming to fromDate happens
            // locally below.
            var url = $"{BaseUrl}?function=TIME_SERIES_DAILY_ADJUSTED&symbol={Uri.EscapeDataString(symbol)}&outputsize=full&apikey={apiKey}";

            var response = await _httpClient.GetAsync(url, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Alpha Vantage historical returned {StatusCode} for {Symbol}", response.StatusCode, symbol);
                return result;
            }

            var content = await response.Content.ReadAsStringAsync(cancellationToken);

            if (content.Contains("Thank you for using Alpha Vantage") || content.Contains("API call frequency"))
            {
                _logger.LogWarning("Alpha Vantage rate limit reached for historical data");
                return result;
            }

            using var doc = JsonDocument.Parse(content);
            var root = doc.RootElement;

            if (!root.TryGetProperty("Time Series (Daily)", out var timeSeries))
            {
                _logger.LogWarning("No 'Time Series (Daily)' in response for {Symbol}", symbol);
                return result;
            }

            // Each property of the series object is one trading day, keyed by its date string.
            foreach (var dateProp in timeSeries.EnumerateObject())
            {
                // Keys that are not dates are skipped. Days before fromDate are dropped, so
                // fromDate itself is included.
                if (!DateOnly.TryParse(dateProp.Name, CultureInfo.InvariantCulture, out var date))
                    continue;

                if (date < fromDate)
                    continue;

                var bar = dateProp.Value;

                // A bar whose open, high, low or close is missing or fails to parse is skipped
                // entirely.
                if (!TryParseDecimal(bar, "1. open", out var open) ||
                    !TryParseDecimal(bar, "2. high", out var high) ||
                    !TryParseDecimal(bar, "3. low", out var low) ||
                    !TryParseDecimal(bar, "4. close", out var close))
                    continue;

                // Volume is optional: if the field is absent or fails to parse, TryParse leaves it
                // at 0 and the bar is still kept.
                var volume = 0L;
                if (bar.TryGetProperty("6. volume", out var volumeProp))
                    long.TryParse(volumeProp.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out volume);

                result.Add(new HistoricalPricePointDto(date, open, high, low, close, volume));
            }

            // Sorts oldest first, whatever order the days had in the response.
            result.Sort((a, b) => a.Date.CompareTo(b.Date));

            _logger.LogInformation("Alpha Vantage: fetched {Count} historical daily records for {Symbol}", result.Count, symbol);
        }
        catch (OperationCanceledException)
        {
            // graceful cancellation
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Alpha Vantage historical fetch failed for {Symbol}", symbol);
        }

        return result;
    }

    /// <summary>
    /// Returns false when the property is missing or its string does not parse as a number; value
    /// is 0 in that case.
    /// </summary>
    private static bool TryParseDecimal(JsonElement element, string propertyName, out decimal value)
    {
        value = 0m;
        return element.TryGetProperty(propertyName, out var prop) &&
               decimal.TryParse(prop.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
    }
}
