namespace RenlaRa.Domain.Investments;

/// <summary>
/// Extension methods for SecurityType enum.
/// </summary>
public static class SecurityTypeExtensions
{
    /// <summary>
    /// Gets the default number of decimal places for quantities of the security type.
    /// </summary>
    public static int GetDefaultDecimalPlaces(this SecurityType type)
    {
        // Crypto quantities need eight places so fractional coins survive rounding; fund shares
        // use four; everything else, including unlisted types, falls back to two.
        return type switch
        {
            SecurityType.Crypto => 8,
            SecurityType.MutualFund => 4,
            SecurityType.PrivateFund => 4,
            _ => 2
        };
    }

    /// <summary>
    /// Gets the default display name for the security type.
    /// </summary>
    public static string GetDisplayName(this SecurityType type)
    {
        // Unlisted enum values fall through to ToString, so a new SecurityType still gets a
        // non-empty label before it is added here.
        return type switch
        {
            SecurityType.Equity => "Stock",
            SecurityType.Etf => "ETF",
            SecurityType.MutualFund => "Mutual Fund",
            SecurityType.FixedIncome => "Fixed Income",
            SecurityType.Crypto => "Cryptocurrency",
            SecurityType.Cash => "Cash",
            SecurityType.Option => "Option",
            SecurityType.Derivative => "Derivative",
            SecurityType.PrivateFund => "Private Fund",
            SecurityType.Other => "Other",
            _ => type.ToString()
        };
    }

    /// <summary>
    /// Maps a Plaid security type string to our SecurityType enum.
    /// </summary>
    public static SecurityType FromPlaidType(string plaidType)
    {
        // Null, empty or blank input maps to Other rather than throwing, so imports never fail on
        // a missing type.
        if (string.IsNullOrWhiteSpace(plaidType))
            return SecurityType.Other;

        // Matching is case-insensitive; "derivative" maps to Option, not Derivative, so no Plaid
        // string ever produces SecurityType.Derivative or PrivateFund.
        return plaidType.ToLowerInvariant() switch
        {
            "equity" => SecurityType.Equity,
            "etf" => SecurityType.Etf,
            "mutual fund" => SecurityType.MutualFund,
            "fixed income" => SecurityType.FixedIncome,
            "cryptocurrency" => SecurityType.Crypto,
            "cash" => SecurityType.Cash,
            "derivative" => SecurityType.Option,
            _ => SecurityType.Other
        };
    }

    /// <summary>
    /// Checks if the security type typically has a ticker symbol.
    /// </summary>
    public static bool CanHaveTicker(this SecurityType type)
    {
        // Every type except PrivateFund and Cash may carry a ticker, including Other and any value
        // added later.
        return type != SecurityType.PrivateFund && type != SecurityType.Cash;
    }
}
