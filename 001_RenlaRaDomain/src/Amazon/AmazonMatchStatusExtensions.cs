namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Extensions for AmazonMatchStatus.
/// </summary>
public static class AmazonMatchStatusExtensions
{
    /// <summary>
    /// Gets whether the status indicates completion (resolved).
    /// </summary>
    public static bool IsCompleted(this AmazonMatchStatus status)
    {
        // Only these two states count as resolved; every other status, including ones with pending
        // splits, is treated as still open.
        return status is AmazonMatchStatus.SplitCreated
            or AmazonMatchStatus.Dismissed;
    }

    /// <summary>
    /// Gets whether the order can be matched.
    /// </summary>
    public static bool CanMatch(this AmazonMatchStatus status)
    {
        // Matched is listed here as well, so an already matched order can be matched again.
        return status is AmazonMatchStatus.Pending
            or AmazonMatchStatus.ReviewRequired
            or AmazonMatchStatus.Matched
            or AmazonMatchStatus.Unmatched;
    }

    /// <summary>
    /// Gets whether the order can have splits created.
    /// </summary>
    public static bool CanCreateSplit(this AmazonMatchStatus status)
    {
        // Splits may be created only after a match, and may continue while the order waits for
        // more transactions.
        return status is AmazonMatchStatus.Matched
            or AmazonMatchStatus.SplitsPending;
    }

    /// <summary>
    /// Gets whether the order is waiting for more transactions to be imported.
    /// </summary>
    public static bool HasPendingSplits(this AmazonMatchStatus status)
    {
        return status == AmazonMatchStatus.SplitsPending;
    }
}
