using System.Text.RegularExpressions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Provides fuzzy matching for payee names to handle variations in transaction descriptions.
/// For example, "Real Canadian Superstore #5510 Burnaby BC" should match "Real Canadian Superstore".
/// </summary>
public static partial class PayeeMatchingHelper
{
    // Minimum length for payee name matching to avoid overly broad matches
    private const int MinPayeeLength = 3;

    // Differentiating qualifiers - if the suffix starts with one of these, it's a DIFFERENT business
    // E.g., "Amazon Music" vs "Amazon" are different retailers, not the same payee
    // E.g., "Amazon AWS" vs "Amazon" are completely different businesses
    private static readonly HashSet<string> DifferentiatingQualifiers = new(StringComparer.OrdinalIgnoreCase)
    {
        "aws", "music", "prime", "prime video", "kindle", "audible",
        "fresh", "web services", "marketplace", "wholesale",
        "gas", "fuel", "insurance", "bank", "financial", "credit",
        "mortgage", "mobile", "wireless", "fiber", "internet"
    };

    /// <summary>
    /// Checks if two payee names should be considered the "same" for deduplication purposes.
    /// Handles variations like "Business Store #1234" matching "Business Store",
    /// but treats "Amazon Music" as DIFFERENT from "Amazon" (different service, different category).
    /// </summary>
    public static bool IsSimilarPayee(string? payeeA, string? payeeB)
    {
        // Null, empty or whitespace-only names never match anything, not even each other.
        if (string.IsNullOrWhiteSpace(payeeA) || string.IsNullOrWhiteSpace(payeeB))
            return false;

        // Exact match - always return true
        if (payeeA.Equals(payeeB, StringComparison.OrdinalIgnoreCase))
            return true;

        // Skip partial matching for very short names to avoid false positives
        if (payeeA.Length < MinPayeeLength || payeeB.Length < MinPayeeLength)
            return false;

        // Normalize both names (remove store numbers, location codes, etc.)
        var normalizedA = NormalizeForMatching(payeeA);
        // Normalizing can strip a name down to nothing, e.g. "#1234" becomes empty, which is
        // rejected below.
        var normalizedB = NormalizeForMatching(payeeB);

        if (string.IsNullOrWhiteSpace(normalizedA) || string.IsNullOrWhiteSpace(normalizedB))
            return false;

        // Check if normalized versions match
        if (normalizedA.Equals(normalizedB, StringComparison.OrdinalIgnoreCase))
            return true;

        // Check if one is a prefix of the other
        // E.g., "Business Store 1234" normalizes to "Business Store"
        // matches "Business Store", but NOT "Business Store DigitalServices" (different service)
        var shorter = normalizedA.Length <= normalizedB.Length ? normalizedA : normalizedB;
        // When lengths tie, shorter and longer are the same string, so StartsWith only succeeds if
        // they are equal.
        var longer = normalizedA.Length > normalizedB.Length ? normalizedA : normalizedB;

        // The shorter name must be at least MinPayeeLength characters
        if (shorter.Length < MinPayeeLength)
            return false;

        // One start with the other
        if (longer.StartsWith(shorter, StringComparison.OrdinalIgnoreCase))
        {
            // If lengths are same after normalization, they're the same payee
            if (longer.Length == shorter.Length)
                return true;

            // Check if the suffix is a DIFFERENTIATING qualifier (different service/product)
            var nextChar = longer[shorter.Length];

            // If there's a space, hyphen, or slash, check what comes after
            if (nextChar is ' ' or '-' or '/' or '.')
            {
                // Skips the separator character itself; for "Amazon Music" against "Amazon" the
                // suffix is "Music".
                var suffix = longer[(shorter.Length + 1)..].Trim();

                // If suffix starts with a differentiating qualifier, it's a DIFFERENT business
                // E.g., "Amazon Music" is different from "Amazon" for categorization purposes
                if (IsDifferentiatingQualifier(suffix))
                    return false;

                // Otherwise it's just a store location/number variation
                return true;
            }
        }

        // A prefix followed directly by a letter is not a match, so "Costco" does not match
        // "Costcoville".
        return false;
    }

    /// <summary>
    /// Normalizes a payee string for comparison purposes, removing variable parts like store numbers.
    /// </summary>
    private static string NormalizeForMatching(string payee)
    {
        // Remove store numbers (#1234, T123, etc.)
        var normalized = StoreNumberPattern().Replace(payee, "");

        // Trim whitespace
        normalized = normalized.Trim();

        // Collapse multiple spaces
        normalized = Regex.Replace(normalized, @"\s+", " ");

        // Removing a store number from the middle can leave a double space, which the previous
        // collapse step has already reduced to one.
        return normalized.Trim();
    }

    /// <summary>
    /// Checks if a suffix indicates a DIFFERENT business (not just a store location).
    /// E.g., "Music" would make "Amazon Music" a different business from "Amazon".
    /// </summary>
    private static bool IsDifferentiatingQualifier(string suffix)
    {
        // Check if suffix starts with any differentiating qualifier
        foreach (var qualifier in DifferentiatingQualifiers)
        {
            // This is a prefix test, so a suffix such as "Gasoline Alley" also counts as
            // differentiating through "gas".
            if (suffix.StartsWith(qualifier, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Matches store numbers like #4085, #8368, T990, or other codes of 3 or more digits
    /// </summary>
    [GeneratedRegex(@"\b[#T]?\d{3,}\b", RegexOptions.IgnoreCase)]
    private static partial Regex StoreNumberPattern();
}
