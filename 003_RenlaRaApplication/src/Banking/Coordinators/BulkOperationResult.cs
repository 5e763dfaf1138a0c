namespace RenlaRa.Application.Banking.Coordinators;

using RenlaRa.Application.Banking.DTOs;

/// <summary>
/// Paged result of pending transactions with counts.
/// </summary>
public class PendingTransactionListResult
{
    /// <summary>
    /// Starts as an empty array, so an unfilled result lists no transactions rather than null.
    /// </summary>
    public IReadOnlyList<PendingTransactionDto> Transactions { get; set; } = Array.Empty<PendingTransactionDto>();
    public TransactionListCounts Counts { get; set; } = new();
}

/// <summary>
/// Counts for transaction list tabs.
/// </summary>
public class TransactionListCounts
{
    public int ForReviewCount { get; set; }
    public int ExcludedCount { get; set; }
    public int MatchedCount { get; set; }
    public int SplitCount { get; set; }
    public int UncategorizedCount { get; set; }
    /// <summary>
    /// Only the review, excluded and matched tabs are summed; SplitCount and UncategorizedCount are
    /// left out of the total. Example: 4 for review, 2 excluded, 3 matched gives 9, whatever the
    /// split count.
    /// </summary>
    public int TotalCount => ForReviewCount + ExcludedCount + MatchedCount;
}

/// <summary>
/// Result of a bulk operation on transactions.
/// </summary>
public class BulkOperationResult
{
    public bool Success { get; set; }
    public int ProcessedCount { get; set; }
    public int FailedCount { get; set; }
    public bool WasCancelled { get; set; }
    public List<string> Errors { get; set; } = new();
}
