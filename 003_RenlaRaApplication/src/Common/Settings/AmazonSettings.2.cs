namespace RenlaRa.Application.Common.Settings;

// Amazon import and matching settings.
public class AmazonSettings
{
    // Days tolerance when matching orders to transactions by date.
    public int DateToleranceDays { get; set; } = 7;

    /// <summary>
    /// Nothing in the matching service reads this flag, so turning it off does not stop
    /// AutoMatchUnmatchedOrdersAsync.
    /// </summary>
    public bool AutoMatchEnabled { get; set; } = true;

    // Minimum confidence (0-100) required for automatic order-to-transaction matching.
    public int AutoMatchThreshold { get; set; } = 70;

    // Minimum match score required to link an order to a transaction.
    public int MinimumMatchScore { get; set; } = 50;

    // Exclude AWS transactions from Amazon matching by default.
    public bool ExcludeAWS { get; set; } = true;

    /// <summary>
    /// Only FindMatchesAsync reads this flag. It skips payees matching "AMAZON PRIME", which
    /// includes Prime Video.
    /// </summary>
    public bool ExcludePrimeSubscription { get; set; } = true;
}
