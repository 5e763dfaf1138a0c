/*
 * Looks up a raw payee string, such as a card-statement line, against the DuckDuckGo
 * instant-answer JSON API and turns the answer into a business type and a spending category.
 * ResearchPayeeAsync normalises the string with CleanPayeeName and returns a cached result if one
 * exists. Otherwise it waits out a shared minimum spacing between requests and sends the query
 * through a Polly policy that retries HTTP 429. ParseDuckDuckGoResponse then reads the JSON,
 * picking a type with ExtractBusinessType and a category with MapBusinessTypeToIndustry. The
 * cache, last-request time and request interval are instance state shared by all callers, and
 * ResearchPayeesBatchAsync repeats the single lookup sequentially.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Polly;
using Polly.Retry;
using RenlaRa.Application.AI.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// Results come back as PayeeResearchResult values: HTTP, parse and other errors become Failed
/// results instead of exceptions, but cancellation while waiting on the cache lock or the spacing
/// delay still throws.
/// </summary>
public class DuckDuckGoService : IDuckDuckGoService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DuckDuckGoService> _logger;
    /// <summary>
    /// Optional; when null every audit call is skipped through the null-conditional operator.
    /// </summary>
    private readonly ICategoryAuditLogger? _auditLogger;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    /// <summary>
    /// Keyed by the cleaned name, case-insensitively, so "Joes Cafe" and "JOES CAFE" share one
    /// entry; it is unbounded and lives as long as this instance.
    /// </summary>
    private readonly Dictionary<string, PayeeResearchResult> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards only the dictionary; it is released before the HTTP call, so two concurrent lookups
    /// of the same uncached name can both query, and the later write wins.
    /// </summary>
    private readonly SemaphoreSlim _cacheLock = new(1, 1);
    /// <summary>
    /// Serialises the spacing check below so concurrent callers are let through one at a time.
    /// </summary>
    private readonly SemaphoreSlim _rateLimiter = new(1, 1);

    /// <summary>
    /// Start time of the most recently permitted request; MinValue lets the first request go
    /// without waiting.
    /// </summary>
    private DateTime _lastRequestTime = DateTime.MinValue;
    /// <summary>
    /// Starts at 500 ms and only ever grows, via the retry callback in the constructor.
    /// </summary>
    private TimeSpan _minRequestInterval = TimeSpan.FromMilliseconds(500);

    public DuckDuckGoService(
        HttpClient httpClient,
        ILogger<DuckDuckGoService> logger,
        Application.AI.Interfaces.ICategoryAuditLogger? auditLogger = null,
        IOptions<WebResearchSettings>? settings = null)
    {
        // The injected client is reconfigured here; HttpClient rejects BaseAddress and Timeout
        // changes once it has sent a request, so it must be unused.
        _httpClient = httpClient;
        _httpClient.BaseAddress = new Uri(settings?.Value.DuckDuckGoBaseUrl ?? WebResearchSettings.DefaultDuckDuckGoBaseUrl);
        _httpClient.DefaultRequestHeaders.Add("User-Agent", "RenlaRa/1.0 (Personal Finance App)");
        // A timeout surfaces as TaskCanceledException and is reported by the matching catch below.
        _httpClient.Timeout = TimeSpan.FromSeconds(10);
        _logger = logger;
        _auditLogger = auditLogger;

        // Only 429 responses are retried, up to three times, so at most four requests go out per
        // lookup; other failures pass straight through.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => r.StatusCode == HttpStatusCode.TooManyRequests)
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: (retryAttempt, response, context) =>
                {
                    // Respect Retry-After header if present, capped at 30s
                    var retryAfter = response?.Result?.Headers?.RetryAfter?.Delta;
                    // Only the delta form of Retry-After is used; a date-form header falls back to
                    // the exponential delay.
                    if (retryAfter.HasValue)
                        return retryAfter.Value <= TimeSpan.FromSeconds(30) ? retryAfter.Value : TimeSpan.FromSeconds(30);
                    // Exponential backoff: 2s, 4s, 8s
                    return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                },
                onRetryAsync: async (outcome, timespan, retryAttempt, context) =>
                {
                    // Each retry also widens the spacing by half, capped at 5000 ms: 500, 750,
                    // 1125, 1687.5 ms and so on. This change outlasts the current call and affects
                    // every later request.
                    _logger.LogWarning("Rate limited (429), retry {Attempt}/3 after {Delay}ms",
                        retryAttempt, timespan.TotalMilliseconds);
                    // Back off rate limiter permanently to avoid future 429s
                    _minRequestInterval = TimeSpan.FromMilliseconds(
                        Math.Min(_minRequestInterval.TotalMilliseconds * 1.5, 5000));
                    // The callback has nothing to await; this keeps the async lambda well-formed.
                    await Task.CompletedTask;
                });
    }

    public bool IsAvailable => true;

    /// <summary>
    /// Flow: validate, clean, cache check, spacing wait, request with retries, parse, audit, cache
    /// store. Parsed outcomes (success, not found, bad JSON) are cached; exception paths are not,
    /// so those are tried again next time.
    /// </summary>
    public async Task<PayeeResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
        {
            return PayeeResearchResult.Failed(payeeName, "Payee name is empty");
        }

        // An empty cleaned name returns NotFound without any network call.
        var cleanedName = CleanPayeeName(payeeName);

        if (string.IsNullOrWhiteSpace(cleanedName))
        {
            return PayeeResearchResult.NotFound(payeeName);
        }

        await _cacheLock.WaitAsync(ct);
        try
        {
            if (_cache.TryGetValue(cleanedName, out var cached))
            {
                _logger.LogDebug("Cache hit for payee: {Payee}", cleanedName);
                return cached;
            }
        }
        finally
        {
            _cacheLock.Release();
        }

        // Spacing is measured between request starts, not completions. Example: with 500 ms
        // spacing and 200 ms since the last start, this caller sleeps 300 ms while holding the
        // semaphore, so queued callers wait behind it.
        await _rateLimiter.WaitAsync(ct);
        try
        {
            var timeSinceLastRequest = DateTime.UtcNow - _lastRequestTime;
            if (timeSinceLastRequest < _minRequestInterval)
            {
                await Task.Delay(_minRequestInterval - timeSinceLastRequest, ct);
            }
            // Recorded before the request is sent, so the next caller measures from this start
            // time.
            _lastRequestTime = DateTime.UtcNow;
        }
        finally
        {
            _rateLimiter.Release();
        }

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        try
        {
            var searchQuery = cleanedName;
            // The query is relative to BaseAddress; no_html and skip_disambig are DuckDuckGo API
            // switches for plain text and no disambiguation pages.
            var url = $"?q={Uri.EscapeDataString(searchQuery)}&format=json&no_html=1&skip_disambig=1";
            // Built only for the audit log, by concatenating the base address and the query
            // string.
            var fullUrl = $"{_httpClient.BaseAddress}{url}";

            _logger.LogDebug("Searching DuckDuckGo for: {Query}", searchQuery);

            // Records how the raw payee was rewritten so a category decision can be traced back to
            // its input.
            _auditLogger?.LogDataTransformation("DDG PayeeName Cleaning", payeeName, cleanedName);

            var response = await _retryPolicy.ExecuteAsync(async ctx =>
                await _httpClient.GetAsync(url, ct), new Polly.Context());

            // Still 429 after the retries are exhausted; returned as a failure and not cached.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                stopwatch.Stop();
                _logger.LogWarning("Rate limited by DuckDuckGo after retries for payee: {Payee}", payeeName);
                _auditLogger?.LogWebResearchRequest(payeeName, cleanedName, "DuckDuckGo", fullUrl,
                    null, false, null, null, "Rate limited - too many requests", stopwatch.Elapsed);
                return PayeeResearchResult.Failed(payeeName, "Rate limited - too many requests");
            }

            // Any other non-success status throws HttpRequestException and is reported by the
            // catch below as a network error.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(ct);

            var result = ParseDuckDuckGoResponse(payeeName, cleanedName, json);

            stopwatch.Stop();
            _auditLogger?.LogWebResearchRequest(payeeName, cleanedName, "DuckDuckGo", fullUrl,
                json, result.Success, result.BusinessType, result.Industry,
                result.ErrorMessage, stopwatch.Elapsed);

            // The cache is keyed by the cleaned name, so differently formatted raw strings that
            // clean to the same text reuse this result.
            await _cacheLock.WaitAsync(ct);
            try
            {
                _cache[cleanedName] = result;
            }
            finally
            {
                _cacheLock.Release();
            }

            return result;
        }
        catch (HttpRequestException ex)
        {
            // Covers connection failures and the non-success statuses from
            // EnsureSuccessStatusCode; the audit URL is left empty on every exception path.
            stopwatch.Stop();
            _logger.LogWarning(ex, "HTTP error researching payee: {Payee}", payeeName);
            _auditLogger?.LogWebResearchRequest(payeeName, cleanedName, "DuckDuckGo", "",
                null, false, null, null, $"Network error: {ex.Message}", stopwatch.Elapsed);
            return PayeeResearchResult.Failed(payeeName, $"Network error: {ex.Message}");
        }
        catch (TaskCanceledException)
        {
            // Reached both by caller cancellation during the request and by the client timeout.
            stopwatch.Stop();
            _logger.LogDebug("Research cancelled for payee: {Payee}", payeeName);
            _auditLogger?.LogWebResearchRequest(payeeName, cleanedName, "DuckDuckGo", "",
                null, false, null, null, "Request cancelled", stopwatch.Elapsed);
            return PayeeResearchResult.Failed(payeeName, "Request cancelled");
        }
        catch (Exception ex)
        {
            // Catch-all for anything else, such as a JSON value that is not a string where
            // GetString is called.
            stopwatch.Stop();
            _logger.LogError(ex, "Error researching payee: {Payee}", payeeName);
            _auditLogger?.LogWebResearchRequest(payeeName, cleanedName, "DuckDuckGo", "",
                null, false, null, null, ex.Message, stopwatch.Elapsed);
            return PayeeResearchResult.Failed(payeeName, ex.Message);
        }
    }

    /// <summary>
    /// Runs lookups one after another, so the shared spacing and cache apply between items.
    /// </summary>
    public async Task<Dictionary<string, PayeeResearchResult>> ResearchPayeesBatchAsync(
        IEnumerable<string> payeeNames,
        IProgress<(int Current, int Total, string? CurrentPayee)>? progress = null,
        CancellationToken ct = default)
    {
        var results = new Dictionary<string, PayeeResearchResult>(StringComparer.OrdinalIgnoreCase);
        // Duplicates are dropped case-insensitively, keeping the first spelling seen, which
        // becomes the key in the returned dictionary.
        var payeeList = payeeNames.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var total = payeeList.Count;
        var completed = 0;

        foreach (var payee in payeeList)
        {
            ct.ThrowIfCancellationRequested();

            // Reported before each lookup with the count finished so far, e.g. (0, 3, "A") then
            // (1, 3, "B"). A final (3, 3, "") marks completion.
            progress?.Report((completed, total, payee));

            var result = await ResearchPayeeAsync(payee, ct);
            results[payee] = result;
            completed++;
        }

        progress?.Report((completed, total, string.Empty));

        return results;
    }

    /// <summary>
    /// Strips processor prefixes, card-network words, locations, dates and reference codes to leave
    /// a searchable name. If that leaves under three characters, it falls back to a domain name or
    /// the lightly tidied original.
    /// </summary>
    private static string CleanPayeeName(string payeeName)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return string.Empty;

        var cleaned = payeeName.Trim();

        // Matches a 2–6 letter code, an asterisk, then the rest, e.g. "SQ *JOES CAFE 12345" gives
        // code "SQ" and remainder "JOES CAFE 12345".
        var serviceMatch = Regex.Match(cleaned, @"^([A-Z]{2,6})\s*\*\s*(.+)$", RegexOptions.IgnoreCase);
        if (serviceMatch.Success)
        {
            var sourceCode = serviceMatch.Groups[1].Value.ToUpperInvariant();
            var remainder = serviceMatch.Groups[2].Value;

            var knownSources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SXM"] = "SiriusXM",
                ["PP"] = "PayPal",
                ["SQ"] = "Square",
                ["AMZN"] = "Amazon",
                ["MSFT"] = "Microsoft",
                ["GOOG"] = "Google",
                ["AAPL"] = "Apple"
            };

            // A remainder of three or more characters is preferred; the code map is used only when
            // the remainder is too short, and an unknown code leaves the string unchanged.
            if (!string.IsNullOrWhiteSpace(remainder) && remainder.Length >= 3)
            {
                cleaned = remainder;
            }
            else if (knownSources.TryGetValue(sourceCode, out var mapped))
            {
                cleaned = mapped;
            }
        }

        // Trailing spaces keep these from matching the start of a longer word.
        string[] posIndicators = {
            "POS ", "DEBIT ", "CREDIT ", "ACH ", "CHECKCARD ", "CHECK CARD ",
            "PURCHASE ", "RECURRING ", "PREAUTH ", "AUTH ", "PENDING ",
            "VISA ", "MASTERCARD ", "MC ", "AMEX ", "DISCOVER ", "TST* ",
            "CHK ", "WEB PMNT ", "ONLINE PMT ", "BILL PAY ", "MOBILE PAYMENT ",
            "CONTACTLESS ", "TAP ", "WWW.", "HTTP://", "HTTPS://",
            "SP ", "INT'L ", "INTL "
        };

        // One pass in array order, so "POS DEBIT X" becomes "X", but "DEBIT POS X" becomes "POS X"
        // because "POS " was checked before "DEBIT " was removed.
        foreach (var indicator in posIndicators)
        {
            if (cleaned.StartsWith(indicator, StringComparison.OrdinalIgnoreCase))
            {
                cleaned = cleaned[indicator.Length..];
            }
        }

        // Leading spaces require a separate word; like the prefixes, this is a single pass in
        // array order.
        string[] suffixesToRemove = {
            " PURCHASE", " DEBIT", " CREDIT", " PAYMENT", " PMT",
            " TRANSACTION", " TXN", " AUTH", " APPROVED",
            " SUBSCR", " SUBSCRIPTION", " RECURRING"
        };

        // Example: "NETFLIX SUBSCRIPTION" loses " SUBSCRIPTION" to become "NETFLIX".
        foreach (var suffix in suffixesToRemove)
        {
            if (cleaned.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                cleaned = cleaned[..^suffix.Length];
            }
        }

        // The state-plus-ZIP pattern runs before the bare ZIP pattern; in the other order " NC
        // 27601" would leave " NC" behind.
        cleaned = Regex.Replace(cleaned, @"\s+[A-Z]{2}\s+\d{5}(-\d{4})?\s*$", "");
        cleaned = Regex.Replace(cleaned, @"\s+\d{5}(-\d{4})?\s*$", "");
        cleaned = Regex.Replace(cleaned, @"\s+\d{2}/\d{2}$", "");
        cleaned = Regex.Replace(cleaned, @"\s+\d{4}-\d{2}-\d{2}$", "");
        // A trailing asterisk followed by six or more alphanumerics is treated as a reference code
        // and removed together with the asterisk.
        cleaned = Regex.Replace(cleaned, @"\s*\*[A-Z0-9]{6,}$", "", RegexOptions.IgnoreCase);
        cleaned = Regex.Replace(cleaned, @"\s*#\d+\s*$", "");
        // Not anchored, so a store number is removed wherever it appears, e.g. "SHOP STORE #123
        // MAIN" becomes "SHOP MAIN".
        cleaned = Regex.Replace(cleaned, @"\s+STORE\s*#?\d+", "", RegexOptions.IgnoreCase);

        // Asterisks not consumed by the patterns above become spaces, and the whitespace collapse
        // below merges them.
        cleaned = cleaned.Replace("*", " ");

        // An optional "CL." prefix is absorbed into the match. Every domain in the string is
        // replaced with the label of the first one found, so "NETFLIX.COM" becomes "NETFLIX".
        var dotMatch = Regex.Match(cleaned, @"(?:CL\.)?([A-Za-z0-9]+)\.(com|net|org|io|co)\b", RegexOptions.IgnoreCase);
        if (dotMatch.Success)
        {
            cleaned = Regex.Replace(cleaned, @"(?:CL\.)?[A-Za-z0-9]+\.(com|net|org|io|co)\b",
                dotMatch.Groups[1].Value, RegexOptions.IgnoreCase);
        }

        cleaned = Regex.Replace(cleaned, @"\s+", " ").Trim();

        // Fallback for over-trimmed results; it works from the original string, not the cleaned
        // one. Example: "TST* AB" cleans to "AB", finds no domain, and becomes "TST AB".
        if (cleaned.Length < 3)
        {
            // Requires three or more letters before the domain and, unlike the earlier domain
            // step, does not accept ".co".
            var dotMatch2 = Regex.Match(payeeName, @"([A-Za-z]{3,})\.(com|net|org|io)", RegexOptions.IgnoreCase);
            if (dotMatch2.Success)
            {
                cleaned = dotMatch2.Groups[1].Value;
            }
            else
            {
                cleaned = Regex.Replace(payeeName, @"[*#]+", " ");
                cleaned = Regex.Replace(cleaned, @"\s+", " ").Trim();
            }
        }

        return cleaned;
    }

    /// <summary>
    /// Gathers description, snippets and a business type from the instant-answer fields. The first
    /// source to yield a type wins: abstract, then related topics, then infobox.
    /// </summary>
    private PayeeResearchResult ParseDuckDuckGoResponse(string originalPayee, string cleanedPayee, string json)
    {
        // Empty body gives an unsuccessful result with no error message; the caller caches it like
        // any other parsed outcome.
        if (string.IsNullOrWhiteSpace(json))
        {
            return new PayeeResearchResult { PayeeName = originalPayee, Success = false };
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;

            var searchSnippets = new List<string>();
            string? bizDescription = null;
            string? businessType = null;
            string? sourceUrl = null;

            if (root.TryGetProperty("Abstract", out var abstractElement))
            {
                var abstractText = abstractElement.GetString();
                if (!string.IsNullOrWhiteSpace(abstractText))
                {
                    bizDescription = abstractText;
                    searchSnippets.Add(abstractText);
                    // The abstract is also the first snippet, and since it is checked first, its
                    // keywords decide the type whenever it yields one.
                    businessType ??= ExtractBusinessType(abstractText);
                }
            }

            if (root.TryGetProperty("AbstractURL", out var urlElement))
            {
                sourceUrl = urlElement.GetString();
            }

            if (root.TryGetProperty("RelatedTopics", out var topicsElement) &&
                topicsElement.ValueKind == JsonValueKind.Array)
            {
                // Takes the first three array entries whether or not they carry Text, so entries
                // without Text use up slots without adding snippets.
                foreach (var topic in topicsElement.EnumerateArray().Take(3))
                {
                    if (topic.TryGetProperty("Text", out var textElement))
                    {
                        var text = textElement.GetString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            searchSnippets.Add(text);
                            businessType ??= ExtractBusinessType(text);
                        }
                    }
                }
            }

            // Infobox values are taken verbatim, so a type found here may not match any key in
            // MapBusinessTypeToIndustry and then gets a null category.
            if (root.TryGetProperty("Infobox", out var infoboxElement) &&
                infoboxElement.ValueKind == JsonValueKind.Object &&
                infoboxElement.TryGetProperty("content", out var contentElement) &&
                contentElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in contentElement.EnumerateArray())
                {
                    if (item.TryGetProperty("label", out var labelElement) &&
                        item.TryGetProperty("value", out var valueElement) &&
                        labelElement.ValueKind == JsonValueKind.String)
                    {
                        var label = labelElement.GetString()?.ToLowerInvariant();
                        var value = valueElement.ValueKind == JsonValueKind.String
                            ? valueElement.GetString()
                            : valueElement.ValueKind == JsonValueKind.Number
                                ? valueElement.ToString()
                                : null;

                        // Labels are lowercased first, so "Industry" and "TYPE" also match;
                        // numeric values are accepted as text.
                        if (label is "type" or "industry" or "category" && !string.IsNullOrWhiteSpace(value))
                        {
                            businessType ??= value;
                        }
                    }
                }
            }

            // The heading is a fallback description, used only when there is no abstract and it
            // differs from the query; an echo of the query adds nothing.
            if (string.IsNullOrWhiteSpace(bizDescription) &&
                root.TryGetProperty("Heading", out var headingElement))
            {
                var heading = headingElement.GetString();
                if (!string.IsNullOrWhiteSpace(heading) &&
                    !heading.Equals(cleanedPayee, StringComparison.OrdinalIgnoreCase))
                {
                    bizDescription = heading;
                }
            }

            // A heading alone still counts as success, with a description and an empty snippet
            // list.
            if (bizDescription == null && searchSnippets.Count == 0)
            {
                _logger.LogDebug("No information found for payee: {Payee}", originalPayee);
                return PayeeResearchResult.NotFound(originalPayee);
            }

            var industry = businessType != null ? MapBusinessTypeToIndustry(businessType) : null;

            return new PayeeResearchResult
            {
                PayeeName = originalPayee,
                Success = true,
                BusinessDescription = bizDescription,
                BusinessType = businessType,
                Industry = industry,
                SourceUrl = sourceUrl,
                SearchSnippets = searchSnippets
            };
        }
        catch (JsonException ex)
        {
            // Malformed JSON becomes a Failed result, and the caller caches it under the cleaned
            // name.
            _logger.LogWarning(ex, "Failed to parse DuckDuckGo response for: {Payee}", originalPayee);
            return PayeeResearchResult.Failed(originalPayee, "Failed to parse search results");
        }
    }

    /// <summary>
    /// Returns the first type in list order with any keyword found as a substring of the lowercased
    /// text, so order breaks ties. Example: "a supermarket and retail chain" yields "Grocery Store"
    /// because it is checked before "Retail Store".
    /// </summary>
    private static string? ExtractBusinessType(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var lower = text.ToLowerInvariant();

        // Matching is by substring, not whole word; spaces are padded into " pet " and " pets" to
        // stop matches inside longer words.
        var typePatterns = new (string Type, string[] Keywords)[]
        {
            ("Coffee Shop", new[] { "coffee", "coffeehouse", "coffee shop", "espresso", "starbucks", "dunkin" }),
            ("Fast Food", new[] { "fast food", "fast-food", "quick service", "drive-thru", "mcdonald", "wendy", "burger king", "taco bell", "chick-fil-a" }),
            ("Food Delivery", new[] { "food delivery", "meal delivery", "doordash", "uber eats", "grubhub", "postmates" }),
            ("Streaming Service", new[] { "streaming service", "stream", "netflix", "spotify", "hulu", "disney+", "hbo", "siriusxm" }),
            ("Gaming", new[] { "video game", "gaming", "playstation", "xbox", "nintendo", "steam", "psn" }),
            ("Subscription", new[] { "subscription", "saas", "software service", "cloud service", "openai", "twilio", "anthropic" }),
            ("Pharmacy", new[] { "pharmacy", "drugstore", "prescription", "cvs", "walgreens", "rite aid" }),
            ("Pet Store", new[] { " pet ", " pets", "pet store", "pet supplies", "chewy", "petco", "petsmart" }),
            ("Electronics", new[] { "electronics", "computer", "best buy", "micro center" }),
            ("Auto Parts", new[] { "auto parts", "car parts", "autozone", "o'reilly", "advance auto" }),
            ("Internet", new[] { "internet provider", "broadband", "isp", "spectrum", "comcast", "xfinity" }),
            ("Telecom", new[] { "wireless", "mobile carrier", "phone company", "verizon", "at&t", "t-mobile" }),
            ("Utility", new[] { "utility", "electric", "gas company", "water company", "power company", "duke energy" }),
            ("Gym/Fitness", new[] { "gym", "fitness", "health club", "workout", "planet fitness" }),
            ("Gas Station", new[] { "gas station", "fuel", "gasoline", "petroleum", "filling station", "shell", "exxon", "chevron", "sheetz" }),
            ("Grocery Store", new[] { "grocery", "supermarket", "food store", "grocer" }),
            ("Home Improvement", new[] { "home improvement", "hardware", "lowe's", "home depot" }),
            ("Restaurant", new[] { "restaurant", "dining", "eatery", "café", "bistro", "diner" }),
            ("Healthcare", new[] { "healthcare", "medical", "hospital", "clinic", "health care" }),
            ("Bank", new[] { "bank", "banking", "financial institution", "credit union" }),
            ("Insurance", new[] { "insurance", "insurer", "underwriter" }),
            ("Travel", new[] { "travel", "airline", "hotel", "lodging", "hospitality" }),
            ("Transportation", new[] { "transportation", "rideshare", "taxi", "transit" }),
            ("Entertainment", new[] { "entertainment", "movie", "music" }),
            ("Online Retailer", new[] { "e-commerce", "online retail", "online store", "online marketplace", "amazon" }),
            ("Retail Store", new[] { "retail", "retailer", "department store", "merchandise" })
        };

        foreach (var (type, keywords) in typePatterns)
        {
            if (keywords.Any(k => lower.Contains(k)))
                return type;
        }

        return null;
    }

    /// <summary>
    /// Exact, case-sensitive match on the type names produced above, plus "Streaming"; any other
    /// string, such as a raw infobox value, maps to null.
    /// </summary>
    private static string? MapBusinessTypeToIndustry(string businessType)
    {
        return businessType switch
        {
            "Coffee Shop" => "Coffee & Cafes",
            "Fast Food" => "Fast Food",
            "Restaurant" => "Restaurants",
            "Food Delivery" => "Food Delivery",
            "Grocery Store" => "Groceries",
            "Retail Store" or "Online Retailer" => "Shopping",
            "Electronics" => "Electronics",
            "Pet Store" => "Pet Supplies",
            "Gas Station" => "Gas & Fuel",
            "Auto Parts" => "Auto Maintenance",
            "Transportation" => "Rideshare/Taxi",
            "Utility" => "Electric",
            "Telecom" => "Phone",
            "Internet" => "Internet",
            "Entertainment" => "Entertainment",
            "Streaming" or "Streaming Service" => "Streaming Services",
            "Subscription" => "Software & Subscriptions",
            "Gaming" => "Games & Apps",
            "Bank" => "Bank Fees",
            "Insurance" => "Home Insurance",
            "Healthcare" or "Pharmacy" => "Pharmacy",
            "Gym/Fitness" => "Fitness & Gym",
            "Travel" => "Travel",
            "Home Improvement" => "Home Improvement",
            _ => null
        };
    }
}
