using System.Text.RegularExpressions;

namespace RenlaRa.Application.Payees;

public static partial class PayeeNoisePatterns
{
    /// <summary>
    /// Matches bank POS transaction noise:
    ///   POS SIG 5/13 VISA #4418
    ///   SIG 4/28 VISA #5778
    /// Strips the POS/SIG prefix, the date, the card network and the " #1234" card suffix.
    /// </summary>
    [GeneratedRegex(
        @"(?:POS\s+)?SIG\s+\d{1,2}/\d{1,2}\s+(?:VISA|MC|MASTERCARD|AMEX)\s*#?\d{3,4}\s*",
        RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex BankPosNoiseRegex();

    /// <summary>
    /// Built once and shared, so every call uses the same generated regex.
    /// </summary>
    public static Regex BankPosNoise { get; } = BankPosNoiseRegex();

    /// <summary>
    /// Removes all matches, e.g. "COFFEE POS SIG 5/13 VISA #4418" becomes "COFFEE"; null comes back
    /// as an empty string.
    /// </summary>
    public static string StripBankNoise(string description)
    {
        // Whitespace-only input is returned as given, untrimmed.
        if (string.IsNullOrWhiteSpace(description))
            return description ?? string.Empty;

        return BankPosNoise.Replace(description, "").Trim();
    }
}
