/*
 * Records that carry Amazon order matching data out of the application layer: a flat order
 * summary, plus one result shape for matching an order to candidate transactions and one for
 * matching a transaction to candidate Amazon orders. Every property is init-only, so values are
 * fixed once the object is built.
 */
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Amazon order summary.
/// </summary>
public record AmazonOrderSummaryDto
{
    public Guid Id { get; init; }
    public string OrderId { get; init; }
    public DateOnly OrderDate { get; init; }
    public DateOnly ShipDate { get; init; }
    public decimal GrandTotal { get; init; }
    public string ItemsSummary { get; init; }
    public int ItemCount { get; init; }
    public AmazonMatchStatus MatchStatus { get; init; }
    /// <summary>
    /// Nullable, so a missing confidence is distinct from a score of zero.
    /// </summary>
    public int? MatchConfidence { get; init; }
    public AmazonOrderStatus OrderStatus { get; init; }
    public Guid? CategoryId { get; init; }
    public string? CategoryPath { get; init; }
    public string? ChargeIdentifier { get; init; }
}

/// <summary>
/// Result of matching an Amazon order against transactions.
/// </summary>
public record AmazonOrderMatchResult
{
    public bool MatchFound { get; init; }
    public AmazonOrderMatchCandidateDto? BestMatch { get; init; }
    /// <summary>
    /// Defaults to an empty list, so callers can enumerate candidates without a null check when
    /// none were set. The result type below uses the same default.
    /// </summary>
    public IReadOnlyList<AmazonOrderMatchCandidateDto> Candidates { get; init; } = [];
    public string? NoMatchReason { get; init; }
}

/// <summary>
/// Result of finding Amazon orders that match a transaction.
/// </summary>
public record TransactionAmazonMatchResult
{
    public bool HasMatches { get; init; }
    public TransactionAmazonMatchCandidate? BestMatch { get; init; }
    public IReadOnlyList<TransactionAmazonMatchCandidate> Candidates { get; init; } = [];
    public bool IsSubscription { get; init; }
    public string? SubscriptionType { get; init; }
    public string? SuggestedCategoryName { get; init; }
}
