using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Coordinators;

/// <summary>
/// Result of Amazon matching, aggregated for UI display.
/// </summary>
public record AmazonMatchCoordinatorResult
{
    /// <summary>
    /// True if high-confidence matches were found.
    /// </summary>
    public bool HasMatches { get; init; }

    /// <summary>
    /// Best matching order (highest confidence).
    /// </summary>
    public TransactionAmazonMatchCandidate? BestMatch { get; init; }

    /// <summary>
    /// All suggested matches for manual selection.
    /// </summary>
    public IReadOnlyList<TransactionAmazonMatchCandidate> Candidates { get; init; } = [];

    /// <summary>
    /// True if payee matches Amazon retailer BUT no order match found.
    /// Indicates this is likely a subscription (Audible, Prime, etc.)
    /// </summary>
    public bool IsSubscription { get; init; }

    /// <summary>
    /// Type of subscription (Audible, Prime, Kindle, etc.) if IsSubscription is true.
    /// </summary>
    public string? SubscriptionType { get; init; }

    /// <summary>
    /// Suggested expense category based on product analysis.
    /// </summary>
    public string? SuggestedCategoryName { get; init; }

    /// <summary>
    /// Error message if something went wrong during investigation.
    /// </summary>
    public string? Error { get; init; }

    /// <summary>
    /// Empty result - no Amazon matches.
    /// </summary>
    public static AmazonMatchCoordinatorResult Empty => new()
    {
        HasMatches = false,
        Candidates = []
    };

    /// <summary>
    /// Error result.
    /// </summary>
    public static AmazonMatchCoordinatorResult WithError(string error) => new()
    {
        HasMatches = false,
        Candidates = [],
        Error = error
    };
}

/// <summary>
/// Result of batch enhancement operation.
/// </summary>
public record AmazonBatchResult
{
    /// <summary>
    /// Counts are reported per batch; MatchedCount and UnmatchedCount are set independently, so
    /// nothing here guarantees their sum equals the batch size.
    /// </summary>
    public int MatchedCount { get; init; }
    public int UnmatchedCount { get; init; }
    public int SubscriptionsCategorized { get; init; }
    public int SplitsCreated { get; init; }
    public int ReturnsProcessed { get; init; }
    /// <summary>
    /// Holds the ids of transactions linked in this batch, so the caller can refresh or highlight
    /// them without re-querying.
    /// </summary>
    public IReadOnlyList<Guid> MatchedTransactionIds { get; init; } = [];
    /// <summary>
    /// Per-item failures are collected here rather than thrown, so one bad transaction does not
    /// stop the rest of the batch.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];
}

/// <summary>
/// Progress report for batch operations.
/// </summary>
public record AmazonBatchProgress
{
    /// <summary>
    /// Current and Total form a position within the batch, for example 3 of 10; a Total of zero
    /// means there is nothing to process.
    /// </summary>
    public int Current { get; init; }
    public int Total { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so progress displays can bind to it before the first
    /// item is reported.
    /// </summary>
    public string CurrentPayee { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}
