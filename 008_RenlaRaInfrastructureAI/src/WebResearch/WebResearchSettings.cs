namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// Settings bound from the "WebResearch" configuration section: the addresses of the search
/// services payees are looked up with, and the Google Custom Search credentials.
/// </summary>
public class WebResearchSettings
{
    public const string SectionName = "WebResearch";

    public const string DefaultDuckDuckGoBaseUrl = "https://api.duckduckgo.com/";

    /// <summary>DuckDuckGo Instant Answer API root (ends with '/').</summary>
    public string DuckDuckGoBaseUrl { get; set; } = DefaultDuckDuckGoBaseUrl;

    /// <summary>Google Custom Search JSON API endpoint.</summary>
    public string GoogleBaseUrl { get; set; } = "https://www.googleapis.com/customsearch/v1";

    public string GoogleApiKey { get; set; } = string.Empty;

    /// <summary>The programmable search engine id (cx).</summary>
    public string GoogleSearchEngineId { get; set; } = string.Empty;
}
