namespace RenlaRa.Domain.Amazon;

// Taken out of AmazonOrder.2.cs, which is not built (it holds another AmazonOrder; AmazonOrder.cs is built).
/// <summary>Matching state of an Amazon order against bank transactions</summary>
public enum AmazonMatchStatus
{
    /// <summary>
    /// Values are persisted as numbers; reordering them would change the meaning of stored rows.
    /// </summary>
    Pending = 0,
    ReviewRequired = 1,
    Matched = 2,
    SplitsPending = 3,
    SplitCreated = 4,
    Dismissed = 5,
    Unmatched = 6
}
