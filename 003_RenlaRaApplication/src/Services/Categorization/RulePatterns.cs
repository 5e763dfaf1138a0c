using System.Text.RegularExpressions;

namespace RenlaRa.Application.Services.Categorization;

/// <summary>
/// Pre-compiled Amazon / AWS regex patterns used by the tagging engine.
/// Compiled once per process via source generators for zero runtime reflection overhead.
/// </summary>
/// <remarks>
/// All patterns are case-insensitive.
/// </remarks>
internal static partial class RulePatterns
{
    /// <summary>
    /// Amazon Prime subscription. Excludes "Prime Video", "Prime MKTP" and "Prime Now" false positives.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*PRIME(?!\s*VIDEO)(?!\s*MKTP)(?!\s*NOW)", RegexOptions.IgnoreCase)]
    internal static partial Regex PrimePattern();

    /// <summary>
    /// Amazon Music streaming.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*MUSIC", RegexOptions.IgnoreCase)]
    internal static partial Regex MusicPattern();

    /// <summary>
    /// Amazon Audible audiobooks / podcasts.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*AUDIBLE|AUDIBLE", RegexOptions.IgnoreCase)]
    internal static partial Regex AudiblePattern();

    /// <summary>
    /// Amazon Kindle / Kindle Unlimited eBook subscriptions.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*KINDLE|KINDLE\s*UNLIMITED", RegexOptions.IgnoreCase)]
    internal static partial Regex KindlePattern();

    /// <summary>
    /// Amazon Prime Video. Must be checked BEFORE <see cref="PrimePattern"/>.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*PRIME\s*VIDEO|AMAZON\s*PRIME\s*TV|PRIME\s*VIDEO|PRIME\s*TV", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    internal static partial Regex PrimeVideoPattern();

    /// <summary>
    /// Amazon Digital Services (AMAZON DIGITAL / AMZN DIGITAL).
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*DIGITAL|AMZN\s*DIGITAL", RegexOptions.IgnoreCase)]
    internal static partial Regex AmazonDigitalPattern();

    /// <summary>
    /// Amazon Business Prime (B2B tier). Must be checked BEFORE <see cref="PrimePattern"/>.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*BUSINESS\s*PRIME|B2B\s*PRIME", RegexOptions.IgnoreCase)]
    internal static partial Regex BusinessPrimePattern();

    /// <summary>
    /// B2B Prime tier on its own.
    /// </summary>
    [GeneratedRegex(@"B2B\s*PRIME", RegexOptions.IgnoreCase)]
    internal static partial Regex B2BPrimePattern();

    /// <summary>
    /// Amazon warranty purchases.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*WARRANT(?:EE|Y)", RegexOptions.IgnoreCase)]
    internal static partial Regex WarrantyPattern();

    /// <summary>
    /// AWS / Amazon Web Services merchant map used by the revenue-mapping service (Category 9).
    /// Returns one of the canonical <c>AwsServiceType</c> strings or null when no match.
    /// </summary>
    /// <param name="merchant">Lower-cased merchant string.</param>
    /// <param name="useServiceLevelTracking">When true, emits per-service analytics types.</param>
    internal static string? MatchAwsService(string? merchant, bool useServiceLevelTracking = true)
    {
        // Null, empty or whitespace-only input yields null before any substring test runs.
        if (string.IsNullOrWhiteSpace(merchant))
        {
            return null;
        }

        // The specific AWS families are tested before the broad "aws"/"amzn" check, so "aws
        // marketplace" maps to marketplace revenue instead of falling through to the generic
        // "AWSRevenue".
        if (merchant.Contains("aws marketplace", StringComparison.Ordinal) ||
            merchant.Contains("aws mktp", StringComparison.Ordinal))
        {
            // With service-level tracking off, every family collapses to the single "AWSRevenue"
            // type.
            return useServiceLevelTracking ? "AWSMarketplaceRevenue" : "AWSRevenue";
        }

        if (merchant.Contains("aws support", StringComparison.Ordinal) ||
            merchant.Contains("aws premium", StringComparison.Ordinal))
        {
            return useServiceLevelTracking ? "AWSSupportRevenue" : "AWSRevenue";
        }

        if (merchant.Contains("aws training", StringComparison.Ordinal) ||
            merchant.Contains("aws certification", StringComparison.Ordinal) ||
            merchant.Contains("aws skill builder", StringComparison.Ordinal))
        {
            return useServiceLevelTracking ? "AWSTrainingRevenue" : "AWSRevenue";
        }

        // "aws ri" and "aws sav" are plain substring tests, so any merchant containing "aws ri..."
        // (for example "aws rides") also lands in the reserved family.
        if (merchant.Contains("aws reserved", StringComparison.Ordinal) ||
            merchant.Contains("aws ri", StringComparison.Ordinal) ||
            merchant.Contains("aws sav", StringComparison.Ordinal) ||
            merchant.Contains("aws saving", StringComparison.Ordinal))
        {
            return useServiceLevelTracking ? "AWSReservedRevenue" : "AWSRevenue";
        }

        // Ordinal, case-sensitive matching means the caller must pass lower-cased text; "AWS" in
        // upper case matches none of these branches.
        if (merchant.Contains("amazon web services", StringComparison.Ordinal) ||
            merchant.Contains("amazon.com", StringComparison.Ordinal) ||
            merchant.Contains("amzn", StringComparison.Ordinal) ||
            merchant.Contains("aws", StringComparison.Ordinal))
        {
            // The generic match ignores the tracking flag because it already returns the coarsest
            // type.
            return "AWSRevenue";
        }

        return null;
    }
}
