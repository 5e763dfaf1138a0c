/*
 * Turns raw bank payee strings into comparable lowercase keys and groups them by fuzzy similarity.
 * Normalize trims the name, removes at most one known prefix, strips a trailing reference code and
 * a long digit run, collapses whitespace and lowercases the result. GroupByNormalizedPayee
 * normalizes each name and adds it to the first existing group whose key AreSimilar accepts.
 * AreSimilar compares by equality, then by containment, then by a Levenshtein distance whose limit
 * grows with length.
 */
using System.Text.RegularExpressions;

namespace RenlaRa.Application.Subscriptions.Services;

public static partial class PayeeNormalizer
{
    /// <summary>
    /// Only the first matching prefix is removed, so a longer form such as "POS PURCHASE " must
    /// come before "POS " in this list.
    /// </summary>
    private static readonly string[] Prefixes =
    [
        "DEBIT PURCHASE ", "RECURRING PAYMENT ", "AUTOMATIC PAYMENT ",
        "ONLINE PAYMENT ", "ACH DEBIT ", "ACH CREDIT ",
        "PAYPAL *", "PAYPAL*", "PP*", "PP *", "TST*", "TST *",
        "SQ *", "SQ*", "SP *", "SP*", "GPC*", "APL*", "APPL*",
        "AMZN*", "AMZ*", "CKE*", "DD *", "WPY*",
        "POS PURCHASE ", "POS ", "CHK ", "INT ",
    ];

    /// <summary>
    /// Matches a trailing keyword such as REF or AUTH, then optional #, : or spaces, then four or
    /// more alphanumerics; for example, "NETFLIX REF#A1B2C3" becomes "NETFLIX".
    /// </summary>
    [GeneratedRegex(@"\s+(REF|CONF|TXN|AUTH|TRACE|SEQ|ID)[#:\s]*[A-Z0-9]{4,}$", RegexOptions.IgnoreCase)]
    private static partial Regex TrailingReferencePattern();

    /// <summary>
    /// Removes a final run of eight or more digits that follows whitespace; shorter digit runs
    /// stay.
    /// </summary>
    [GeneratedRegex(@"\s+\d{8,}$")]
    private static partial Regex TrailingNumericCodePattern();

    public static string Normalize(string payeeName)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
        {
            return string.Empty;
        }

        var result = payeeName.Trim();

        foreach (var prefix in Prefixes)
        {
            if (result.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // TrimStart drops the space left behind by prefixes that have no trailing space,
                // such as "PP*" in "PP* SPOTIFY".
                result = result[prefix.Length..].TrimStart();
                break;
            }
        }

        result = TrailingReferencePattern().Replace(result, string.Empty);
        // Each pattern runs once. "ACME AUTH 1234 99999999" fails the reference pattern, because
        // the digit run follows 1234, so it ends as "ACME AUTH 1234".
        result = TrailingNumericCodePattern().Replace(result, string.Empty);

        result = NormalizeWhitespace(result);
        result = result.ToLowerInvariant().Trim();

        return result;
    }

    /// <summary>
    /// Null or empty inputs are never similar, not even to each other.
    /// </summary>
    public static bool AreSimilar(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
        {
            return false;
        }

        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var lowerA = a.ToLowerInvariant();
        var lowerB = b.ToLowerInvariant();

        if (lowerA == lowerB)
        {
            return true;
        }

        var minLength = Math.Min(lowerA.Length, lowerB.Length);
        // Containment counts only when the shorter string has at least four characters, so
        // "netflix" matches "netflix inc" but "ab" does not match "abc corp".
        if (minLength >= 4)
        {
            if (lowerA.Contains(lowerB) || lowerB.Contains(lowerA))
            {
                return true;
            }
        }

        var maxLen = Math.Max(lowerA.Length, lowerB.Length);
        if (maxLen == 0)
        {
            return true;
        }

        var distance = LevenshteinDistance(lowerA, lowerB);
        // The allowed edit count scales with the longer string's length. For example, "hulu" and
        // "holu" have a maximum length of 4, which allows 1 edit, and their distance is 1, so they
        // are similar. Strings of 21 or more characters allow 4 edits.
        var maxDistance = maxLen switch
        {
            <= 5 => 1,
            <= 10 => 2,
            <= 20 => 3,
            _ => 4
        };

        return distance <= maxDistance;
    }

    /// <summary>
    /// Keys are normalized names, and each list holds the original strings. Names that normalize to
    /// empty are dropped. Matching takes the first fitting group, and keys never change, so the
    /// result can depend on input order.
    /// </summary>
    public static Dictionary<string, List<string>> GroupByNormalizedPayee(IEnumerable<string> payeeNames)
    {
        var groups = new Dictionary<string, List<string>>();
        var normalizedToOriginal = new Dictionary<string, string>();

        foreach (var name in payeeNames)
        {
            var normalized = Normalize(name);
            if (string.IsNullOrEmpty(normalized))
            {
                continue;
            }

            var matched = false;
            foreach (var group in groups)
            {
                var (existingKey, _) = group;
                if (AreSimilar(normalized, existingKey))
                {
                    // This changes a list value, not the dictionary, so the enumeration stays
                    // valid, and the loop breaks right after.
                    groups[existingKey].Add(name);
                    normalizedToOriginal[normalized] = existingKey;
                    matched = true;
                    break;
                }
            }

            if (!matched)
            {
                groups[normalized] = [name];
                normalizedToOriginal[normalized] = normalized;
            }
        }

        return groups;
    }

    /// <summary>
    /// Computes edit distance in O(m·n) time using two rolling rows of n+1 cells; for example,
    /// "hulu" to "holu" gives 1.
    /// </summary>
    internal static int LevenshteinDistance(string s, string t)
    {
        var m = s.Length;
        var n = t.Length;

        if (m == 0)
        {
            return n;
        }

        if (n == 0)
        {
            return m;
        }

        var prev = new int[n + 1];
        var curr = new int[n + 1];

        for (var j = 0; j <= n; j++)
        {
            prev[j] = j;
        }

        for (var i = 1; i <= m; i++)
        {
            curr[0] = i;
            for (var j = 1; j <= n; j++)
            {
                var cost = s[i - 1] == t[j - 1] ? 0 : 1;
                curr[j] = Math.Min(
                    Math.Min(prev[j] + 1, curr[j - 1] + 1),
                    prev[j - 1] + cost);
            }

            (prev, curr) = (curr, prev);
        }

        // After the last swap the final computed row is in prev, so its last cell holds the
        // distance.
        return prev[n];
    }

    /// <summary>
    /// Replaces each whitespace run, including tabs and newlines, with a single space. A leading or
    /// trailing run becomes one space, which Normalize then trims.
    /// </summary>
    private static string NormalizeWhitespace(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // The output is never longer than the input, so a buffer of the input's length is enough.
        Span<char> buffer = new char[input.Length];
        var idx = 0;
        var previousWasSpace = false;

        foreach (var c in input)
        {
            if (char.IsWhiteSpace(c))
            {
                if (!previousWasSpace)
                {
                    buffer[idx++] = ' ';
                    previousWasSpace = true;
                }
            }
            else
            {
                buffer[idx++] = c;
                previousWasSpace = false;
            }
        }

        return new string(buffer[..idx]);
    }
}
