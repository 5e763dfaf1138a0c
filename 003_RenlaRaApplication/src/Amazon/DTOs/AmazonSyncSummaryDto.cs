/*
 * Immutable record of Amazon sync results: match-status counts, total spent, last sync time and
 * recent order summaries.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record AmazonSyncSummaryDto
{
    public int TotalOrders { get; init; }
    public int MatchedCount { get; init; }
    public int NeedsReviewCount { get; init; }
    public int UnmatchedCount { get; init; }
    public int SplitCreatedCount { get; init; }
    public decimal TotalSpent { get; init; }
    public DateTime? LastSyncTime { get; init; }
    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<AmazonOrderSummaryDto> RecentOrders { get; init; } = Array.Empty<AmazonOrderSummaryDto>();
}
