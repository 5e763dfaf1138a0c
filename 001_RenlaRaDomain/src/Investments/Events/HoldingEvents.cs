using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments.Events;

/// <summary>
/// Event raised when shares are added (purchased) to a holding.
/// </summary>
public record HoldingSharesAddedEvent(
    HoldingId HoldingId,
    decimal Shares,
    Money Cost,
    InvestmentAction Action) : IDomainEvent
{
    /// <summary>
    /// Set once, in UTC, when the record is built. A with-expression copies it instead of
    /// restamping it. Record equality includes it, so otherwise identical events made at different
    /// moments are not equal.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Event raised when shares are sold from a holding.
/// </summary>
public record HoldingSharesSoldEvent(
    HoldingId HoldingId,
    decimal Shares,
    Money CostBasis,
    Money Proceeds,
    Money RealizedGainLoss) : IDomainEvent
{
    /// <summary>
    /// This is not a positional parameter, so callers cannot supply the time. An event rebuilt from
    /// stored data gets the current time.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Event raised when a stock split is processed for a holding.
/// </summary>
public record HoldingSplitProcessedEvent(
    HoldingId HoldingId,
    decimal OldShares,
    decimal NewShares,
    decimal SplitRatio) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Event raised when a holding is closed (fully sold).
/// </summary>
public record HoldingClosedEvent(
    HoldingId HoldingId,
    SecurityId SecurityId) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
