using System.Text.RegularExpressions;

namespace RenlaRa.Application.Payees;

/// <summary>
/// Strips touchtone phone number suffixes (as inserted by IVR systems) and optional
/// leading URLs from imported transaction descriptions so they can be stored as
/// cleaner original names and matched against rules more reliably.
/// </summary>
/// <remarks>
/// A touchtone number is a word of
/// 7–15 characters composed entirely of digits and common symbols (* # - + .)
/// that contains at least 7 digits and appears as the last space-separated word in
/// the description. Sequences of mostly alphabetic text or plain ZIP codes (5–6
/// digits) are not matched.
/// 
/// Examples:
/// "Amazon.com 8884215177"    → "Amazon.com"
/// "Walmart Store #5678 4075551234" → "Walmart Store #5678"
/// 
/// Hyphens between digits (as in ZIP+4 "75201-7691") are treated as numeric
/// delimiters.  Pure-alpha hyphenated words (as in "Walt-Disney") are never stripped.
/// </remarks>
public static class DescriptionNormalizer
{
    // File URLs start with optional whitespace at the beginning
    private static readonly Regex FileUrlRegex = new(
        @"^[\s]*(?:https?://|ftp://|ftps://|ssh://|rdp://|vnc://|file://|udp://)[^\s]*[\s]*",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Strips any URL prefix then any touchtone suffix from a raw imported description.</summary>
    public static string? Normalize(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return null;
        }

        // URLs are stripped first so that a description consisting only of a URL and a number
        // still leaves the number as the last token to test.
        var result = StripUrlPrefix(description);
        result = StripTouchtoneNumbers(result);
        // Null rather than an empty string is returned when nothing remains, for example when the
        // input was only a URL.
        return string.IsNullOrWhiteSpace(result) ? null : result;
    }

    /// <summary>
    /// Recursively strips any number of leading URL-like prefixes
    /// (e.g. "http://shop.example http://pay.example Merchant").
    /// </summary>
    private static string StripUrlPrefix(string description)
    {
        var match = FileUrlRegex.Match(description);
        if (!match.Success)
        {
            return description.Trim();
        }

        // Each pass removes one URL together with the whitespace that follows it; recursion ends
        // because every successful match consumes at least the scheme.
        return StripUrlPrefix(description.Substring(match.Length));
    }

    /// <summary>
    /// Returns the trailing touchtone phone number of the description, or null if none.
    /// </summary>
    public static string? ExtractTouchtoneNumber(string? description)
    {
        if (string.IsNullOrWhiteSpace(description)) return null;
        var tokens = (description ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // A single token is never treated as a phone number, so a description made up only of a
        // number is kept whole.
        if (tokens.Length < 2) return null;
        return IsTouchtoneToken(tokens[^1]) ? tokens[^1] : null;
    }

    // ----------------------------- internals ---------------------------------

    /// <summary>
    /// Removes a recognised touchtone phone number from the end of the description.
    /// Only the last space-separated token is tested; if it qualifies it is omitted.
    /// </summary>
    private static string StripTouchtoneNumbers(string description)
    {
        var tokens = description.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length < 2) return description;
        if (!IsTouchtoneToken(tokens[^1])) return description;

        // Rejoining with single spaces collapses any runs of whitespace that were inside the kept
        // text.
        var result = string.Join(' ', tokens[..^1]).TrimEnd();
        // Also strip a trailing ".0" left behind by phone numbers stored as xxx.xxx.xxxx.0
        return result.Length > 2 && result[^1] == '0' && result[^2] == '.'
            ? result[..^2].TrimEnd()
            : result;
    }

    /// <summary>
    /// Returns true when the token looks like a phone number in the IVR touchtone range.
    /// 
    /// A touchtone number is composed entirely of digits and common contact symbols
    /// with at least 7 digits.  Pure-alpha tokens (even hyphenated words) are rejected,
    /// and plain zip codes (≤6 pure digits) are not matched.  Hyphens that appear
    /// between two digits are treated as delimiters and not counted as alpha.
    /// </summary>
    private static bool IsTouchtoneToken(string token)
    {
        // The length limits apply to the whole token, so a 16-character number such as
        // "+1-800-555-12345" is kept even though it holds enough digits.
        if (token.Length is < 7 or > 15) return false;

        int digits = 0;
        bool hasAlphaToken = false;
        int i = 0;

        while (i < token.Length)
        {
            // Skip hyphen that sits between two digits — it is a numeric delimiter.
            if (i > 0 && i + 1 < token.Length && token[i] == '-'
                && char.IsAsciiDigit(token[i - 1]) && char.IsAsciiDigit(token[i + 1]))
            {
                i++;
                continue;
            }

            // Callers split tokens on whitespace, so this branch is reached only when the method
            // gets a string that still contains spaces.
            if (token[i] == ' ')
            {
                // Close the current word and check whether it contains a letter.
                int wordStart = i - 1;
                while (wordStart >= 0 && token[wordStart] != ' ') wordStart--;
                if (hasAlphaToken && IsAllDigitsOrSymbols(token[(wordStart + 1)..i]))
                    hasAlphaToken = false;
                i++;
                continue;
            }

            if (token[i] is >= '0' and <= '9') { digits++; }
            else if (token[i] is '*' or '#' or '-' or '+' or '.') { /* separator/symbol */ }
            else { hasAlphaToken = true; break; }   // any other character — not a phone number

            i++;
        }

        // Check the last word segment (start..^1).
        int lastStart = token.Length - 1;
        while (lastStart >= 0 && token[lastStart] != ' ') lastStart--;
        // For a token with no spaces the last word is the whole token, which cannot be all digits
        // or symbols once a letter set the flag, so the flag stays set.
        if (hasAlphaToken && IsAllDigitsOrSymbols(token[(lastStart + 1)..]))
            hasAlphaToken = false;

        // Seven digits are needed: "555-1234" passes with 7, while a ZIP such as "75201" fails the
        // length check first.
        return !hasAlphaToken && digits >= 7;
    }

    private static bool IsAllDigitsOrSymbols(ReadOnlySpan<char> span)
    {
        bool hasLetter = false;
        foreach (char c in span)
            if (!char.IsAsciiDigit(c) && c is not ('*' or '#' or '-' or '+' or '.'))
                hasLetter = true;
        return !hasLetter;
    }
}
