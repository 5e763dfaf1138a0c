using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Data transfer object for investment holdings.
/// </summary>
public record HoldingDto
{
    /// <summary>
    /// Like every property here, Id is init-only, so use a with expression to derive a changed
    /// copy.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// AccountId and AccountName are separate init properties that nothing here keeps in step, so
    /// set both from the same account.
    /// </summary>
    public Guid AccountId { get; init; }
    /// <summary>
    /// AccountName defaults to an empty string, so readers need no null check unless a caller sets
    /// null explicitly.
    /// </summary>
    public string AccountName { get; init; } = string.Empty;
    /// <summary>
    /// SecurityId is a non-nullable Guid, so a record built without it holds Guid.Empty rather than
    /// null.
    /// </summary>
    public Guid SecurityId { get; init; }
    /// <summary>
    /// Security is nullable while SecurityId is always present, so check Security for null before
    /// reading its symbol or name.
    /// </summary>
    public SecuritySummaryDto? Security { get; init; }

    /// <summary>
    /// Number of shares/units held.
    /// </summary>
    public decimal Shares { get; init; }

    /// <summary>
    /// Total cost basis for this holding.
    /// </summary>
    public decimal CostBasis { get; init; }

    /// <summary>
    /// Currency of the cost basis.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";

    /// <summary>
    /// Average cost per share (CostBasis / Shares).
    /// </summary>
    public decimal AverageCostPerShare { get; init; }

    /// <summary>
    /// Current price per share from latest snapshot.
    /// </summary>
    public decimal? CurrentPrice { get; init; }

    /// <summary>
    /// Current market value (CurrentPrice * Shares).
    /// </summary>
    public decimal? CurrentValue { get; init; }

    /// <summary>
    /// Unrealized gain/loss (CurrentValue - CostBasis).
    /// </summary>
    public decimal? UnrealizedGainLoss { get; init; }

    /// <summary>
    /// Unrealized gain/loss as a percentage of cost basis.
    /// </summary>
    public decimal? UnrealizedGainLossPercent { get; init; }

    /// <summary>
    /// Day change in value.
    /// </summary>
    public decimal? DayGainLoss { get; init; }

    /// <summary>
    /// Day change percentage.
    /// </summary>
    public decimal? DayGainLossPercent { get; init; }

    /// <summary>
    /// Date of first purchase.
    /// </summary>
    public DateTime FirstPurchaseDate { get; init; }

    /// <summary>
    /// Date of last activity (buy, sell, etc).
    /// </summary>
    public DateTime LastActivityDate { get; init; }

    /// <summary>
    /// Total realized gain/loss from sales.
    /// </summary>
    public decimal TotalRealizedGainLoss { get; init; }

    /// <summary>
    /// Whether this holding is still active (has shares).
    /// </summary>
    public bool IsActive { get; init; }

    /// <summary>
    /// Whether this is a manually created holding entity.
    /// </summary>
    public bool IsManual { get; init; }
}
