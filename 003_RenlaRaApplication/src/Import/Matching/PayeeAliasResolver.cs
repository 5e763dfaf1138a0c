/*
 * Rewrites a payee string whose start matches a known prefix, ignoring case, by swapping that
 * prefix for a canonical name and keeping the rest; any other input comes back unchanged.
 */
namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Resolves known additional-noise aliases to canonical payee names.
/// </summary>
public static class PayeeAliasResolver
{
    /// <summary>
    /// Order matters because the first matching entry wins, so longer forms such as "DD
    /// DOORDASHDASHPASS" and "WM SUPERCENTER" must come before "DD DOORDASH" and "WM ".
    /// </summary>
    private static readonly (string Prefix, string Canonical)[] PrefixAliases =
    [
        ("CHASE CREDIT CRD AUTOPAY", "AUTOPAY"),
        ("AUTOMATIC PAYMENT", "AUTOPAY"),
        ("LOWES PAYMENT", "AUTOPAY"),
        ("AMZN", "AMAZON"),
        ("BESTBUYMKT", "BEST BUY"),
        ("BESTBUY", "BEST BUY"),
        ("DUKEENERGY", "DUKE ENERGY"),
        ("DD DOORDASHDASHPASS", "DOORDASH DASHPASS"),
        ("DD DOORDASH", "DOORDASH"),
        ("TJX ", "TJMAXX "),
        ("WM SUPERCENTER", "WALMART"),
        ("WM ", "WALMART "),
        ("VENMO PAYMENT", "VENMO"),
    ];

    /// <summary>
    /// Resolves known additional-noise aliases to canonical payee names.
    /// </summary>
    public static string ResolveAliases(string normalizedPayee)
    {
        // Null or empty input is returned as is, so null stays null.
        if (string.IsNullOrEmpty(normalizedPayee))
        {
            return normalizedPayee;
        }

        foreach (var (prefix, canonical) in PrefixAliases)
        {
            if (normalizedPayee.Length >= prefix.Length &&
                normalizedPayee.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // For example, "AMZN MKTP US" becomes "AMAZON" plus " MKTP US", giving "AMAZON
                // MKTP US".
                return canonical + normalizedPayee[prefix.Length..];
            }
        }

        return normalizedPayee;
    }
}
