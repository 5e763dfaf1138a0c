/*
 * Carries one transaction's match against an Amazon order, with its score, subscription flags and
 * prior category and split state.
 */
namespace RenlaRa.Application.AI.DTOs;

public record AmazonMatchResult
{
    public Guid TransactionId { get; init; }
    public required string PayeeName { get; init; }
    public decimal Amount { get; init; }
    public string? AmazonOrderNumber { get; init; }
    public int ItemCount { get; init; }
    public string? ItemsSummary { get; init; }
    public int MatchScore { get; init; }
    public bool IsSubscription { get; init; }
    public string? SubscriptionType { get; init; }
    public Guid? PreviousCategoryId { get; init; }
    public bool HadSplitsBefore { get; init; }
    /// <summary>
    /// The only settable property here, so every result starts included and can be toggled after
    /// creation.
    /// </summary>
    public bool IsIncluded { get; set; } = true;
}
