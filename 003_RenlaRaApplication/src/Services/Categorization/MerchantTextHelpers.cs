using System.Globalization;
using System.Text.RegularExpressions;

namespace RenlaRa.Application.Services.Categorization;

/// <summary>
/// Merchant text normalisation the tagging engine matches against: lower case, trimmed, runs of
/// whitespace folded to one space, so rules can look for fixed lower-case fragments.
/// </summary>
internal static partial class AmazonInferenceEngine
{
    public static string NormalizeMerchantForMatching(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        return Whitespace().Replace(text.Trim(), " ").ToLowerInvariant();
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();
}

/// <summary>
/// Date helpers for the tagging engine's seasonal rules.
/// </summary>
internal static class BooksManager
{
    /// <summary>
    /// The zero-padded "MM-dd" of an ISO date text (for example "2024-07-18T00:00:00Z" gives
    /// "07-18"); empty when the text is not a date.
    /// </summary>
    public static string GetSeasonalMMDD(string? isoDate)
    {
        if (string.IsNullOrWhiteSpace(isoDate))
            return string.Empty;

        return DateTime.TryParse(isoDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
            ? date.ToString("MM-dd", CultureInfo.InvariantCulture)
            : string.Empty;
    }
}
