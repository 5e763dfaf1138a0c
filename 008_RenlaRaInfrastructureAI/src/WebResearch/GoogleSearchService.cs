using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// Looks payees up with the Google Custom Search JSON API ({GoogleBaseUrl}?key=&amp;cx=&amp;q=) and
/// reads a business description and type from the top results' titles, snippets and page
/// metadata. Available only when an API key and a search engine id are set.
/// </summary>
public class GoogleSearchService : IGoogleSearchService
{
    private readonly HttpClient _httpClient;
    private readonly WebResearchSettings _settings;
    private readonly ILogger<GoogleSearchService> _logger;
    private readonly ICategoryAuditLogger? _auditLogger;
    private readonly Dictionary<string, PayeeResearchResult> _cache = new(StringComparer.OrdinalIgnoreCase);
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    public GoogleSearchService(
        HttpClient httpClient,
        IOptions<WebResearchSettings> settings,
        ILogger<GoogleSearchService> logger,
        ICategoryAuditLogger? auditLogger = null)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
        _logger = logger;
        _auditLogger = auditLogger;
        _httpClient.Timeout = TimeSpan.FromSeconds(10);
    }

    public bool IsAvailable =>
        !string.IsNullOrWhiteSpace(_settings.GoogleApiKey) && !string.IsNullOrWhiteSpace(_settings.GoogleSearchEngineId);

    public async Task<PayeeResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return PayeeResearchResult.Failed(payeeName, "Payee name is empty");
        if (!IsAvailable)
            return PayeeResearchResult.Failed(payeeName, "Google search is not configured");

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_cache.TryGetValue(payeeName, out var cached))
                return cached;
        }
        finally
        {
            _cacheLock.Release();
        }

        var query = $"{payeeName.Trim()} business";
        var url = $"{_settings.GoogleBaseUrl}?key={Uri.EscapeDataString(_settings.GoogleApiKey)}"
                  + $"&cx={Uri.EscapeDataString(_settings.GoogleSearchEngineId)}&num=5&q={Uri.EscapeDataString(query)}";
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        try
        {
            using var response = await _httpClient.GetAsync(url, ct);
            var json = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
            {
                _auditLogger?.LogWebResearchRequest(payeeName, query, "Google", _settings.GoogleBaseUrl, json, false, null, null,
                    $"HTTP {(int)response.StatusCode}", stopwatch.Elapsed);
                return PayeeResearchResult.Failed(payeeName, $"Google search failed ({(int)response.StatusCode})");
            }

            var result = Parse(payeeName, json);
            _auditLogger?.LogWebResearchRequest(payeeName, query, "Google", _settings.GoogleBaseUrl, json, result.Success,
                result.BusinessType, result.Industry, result.ErrorMessage, stopwatch.Elapsed);

            await _cacheLock.WaitAsync(ct);
            try
            {
                _cache[payeeName] = result;
            }
            finally
            {
                _cacheLock.Release();
            }
            return result;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            _logger.LogWarning(ex, "Google search failed for {Payee}", payeeName);
            return PayeeResearchResult.Failed(payeeName, ex.Message);
        }
    }

    public async Task<Dictionary<string, PayeeResearchResult>> ResearchPayeesBatchAsync(
        IEnumerable<string> payeeNames,
        IProgress<(int Current, int Total, string? CurrentPayee)>? progress = null,
        CancellationToken ct = default)
    {
        var results = new Dictionary<string, PayeeResearchResult>(StringComparer.OrdinalIgnoreCase);
        var payees = payeeNames.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        for (var i = 0; i < payees.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            progress?.Report((i, payees.Count, payees[i]));
            results[payees[i]] = await ResearchPayeeAsync(payees[i], ct);
        }
        progress?.Report((payees.Count, payees.Count, null));
        return results;
    }

    private static PayeeResearchResult Parse(string payeeName, string json)
    {
        using var doc = JsonDocument.Parse(json);
        if (!doc.RootElement.TryGetProperty("items", out var items) || items.GetArrayLength() == 0)
            return PayeeResearchResult.NotFound(payeeName);

        var snippets = new List<string>();
        string? description = null;
        string? sourceUrl = null;
        string? businessType = null;

        foreach (var item in items.EnumerateArray())
        {
            var title = item.TryGetProperty("title", out var t) ? t.GetString() : null;
            var snippet = item.TryGetProperty("snippet", out var s) ? s.GetString()?.Replace("\n", " ") : null;
            if (!string.IsNullOrWhiteSpace(snippet))
                snippets.Add(snippet);
            description ??= snippet;
            sourceUrl ??= item.TryGetProperty("link", out var l) ? l.GetString() : null;

            // schema.org type of the page (LocalBusiness, Restaurant, ...) when the page declares one.
            if (businessType is null && item.TryGetProperty("pagemap", out var pagemap))
            {
                foreach (var section in pagemap.EnumerateObject())
                {
                    if (section.Name is "organization" or "localbusiness" or "restaurant" or "store")
                    {
                        businessType = section.Name switch
                        {
                            "restaurant" => "Restaurant",
                            "store" => "Retail Store",
                            _ => null
                        };
                    }
                }
            }
            businessType ??= Classify($"{title} {snippet}");
        }

        return new PayeeResearchResult
        {
            PayeeName = payeeName,
            Success = true,
            BusinessDescription = description,
            BusinessType = businessType,
            Industry = businessType,
            SourceUrl = sourceUrl,
            SearchSnippets = snippets
        };
    }

    private static string? Classify(string text)
    {
        var lower = text.ToLowerInvariant();
        (string Type, string[] Words)[] types =
        {
            ("Coffee Shop", new[] { "coffee", "cafe", "espresso" }),
            ("Restaurant", new[] { "restaurant", "grill", "diner", "pizza", "sushi", "menu" }),
            ("Grocery Store", new[] { "grocery", "supermarket" }),
            ("Gas Station", new[] { "gas station", "fuel" }),
            ("Pharmacy", new[] { "pharmacy", "drugstore" }),
            ("Subscription", new[] { "subscription", "software", "saas", "app" }),
            ("Utility", new[] { "utility", "electric", "water service" }),
            ("Healthcare", new[] { "clinic", "medical", "dentist", "doctor" }),
            ("Retail Store", new[] { "store", "shop", "retail" }),
        };
        return types.FirstOrDefault(t => t.Words.Any(lower.Contains)).Type;
    }
}
