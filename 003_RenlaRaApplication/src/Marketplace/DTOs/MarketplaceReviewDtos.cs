/*
 * Defines four immutable records, each with only init-only properties and no behaviour, holding
 * fee mapping rules, single settlement lines with amount and description, settlement summaries
 * with period, payout and line counts, and candidate transaction matches. They share no state and
 * call no code, and as records they compare equal when all their property values match.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public record FeeMappingDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Nullable, so a mapping can be stored with no platform set.
    /// </summary>
    public MarketplacePlatform? Platform { get; init; }
    public string? MarketplaceKey { get; init; }
    public FeeMappingMatchType MatchType { get; init; }
    public Guid TargetCategoryId { get; init; }
    /// <summary>
    /// Only the category target is required here; the account target may be null.
    /// </summary>
    public Guid? TargetAccountId { get; init; }
    public SettlementLineCategory LineCategory { get; init; }
    public bool IsSystemDefault { get; init; }
    public bool IsAutoApproved { get; init; }
    public string? Description { get; init; }
    public int Priority { get; init; }
    public int TimesApplied { get; init; }
}

public record UnmappedFeeDto
{
    public Guid SettlementLineId { get; init; }
    public Guid SettlementId { get; init; }
    public string? AmountDescription { get; init; }
    public string? NormalizedDescription { get; init; }
    public decimal Amount { get; init; }
    public string? TransactionType { get; init; }
    public string? OrderId { get; init; }
    public DateOnly PostingDate { get; init; }
}

public record PendingSettlementDto
{
    public Guid Id { get; init; }
    public string? ExternalSettlementId { get; init; }
    public DateOnly PeriodStart { get; init; }
    public DateOnly PeriodEnd { get; init; }
    public decimal NetPayout { get; init; }
    public SettlementStatus Status { get; init; }
    public int TotalLines { get; init; }
    public int UnmappedLines { get; init; }
    /// <summary>
    /// Unlike the DateOnly period bounds, this carries a time of day.
    /// </summary>
    public DateTime ImportedAt { get; init; }
}

public record SettlementMatchSuggestionDto
{
    public Guid TransactionId { get; init; }
    public Guid AccountId { get; init; }
    public string? AccountName { get; init; }
    public decimal Amount { get; init; }
    public DateOnly Date { get; init; }
    public string? PayeeName { get; init; }

    /// <summary>
    /// Neither Variance nor Confidence has a range or scale enforced by this record.
    /// </summary>
    public decimal Variance { get; init; }

    public decimal Confidence { get; init; }
}
