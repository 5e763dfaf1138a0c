/*
 * Options read by the NSI lookup service and provider, with defaults used when configuration omits
 * a value.
 */
namespace RenlaRa.Infrastructure.AI.NSI;

public class NSISettings
{
    public const string SectionName = "NSI";

    public bool Enabled { get; set; } = true;

    public int RefreshIntervalDays { get; set; } = 7;

    /// <summary>
    /// At the default of 0.70, every fuzzy result (0.70 to 0.80) passes the provider's confidence
    /// filter.
    /// </summary>
    public decimal MinMatchConfidence { get; set; } = 0.70m;

    public bool EnableFuzzyMatching { get; set; } = true;

    /// <summary>
    /// Fuzzy confidence divides by (1 − this value), so it must stay below 1.0.
    /// </summary>
    public decimal FuzzyMatchThreshold { get; set; } = 0.85m;

    public decimal MinCategoryReliability { get; set; } = 0.40m;

    public int MinSamplesForRejection { get; set; } = 5;

    public int HttpTimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Where the name-suggestion-index brand data (nsi.json) is downloaded from on refresh.
    /// </summary>
    public string DataUrl { get; set; } = "https://cdn.jsdelivr.net/npm/name-suggestion-index@latest/dist/nsi.min.json";
}
