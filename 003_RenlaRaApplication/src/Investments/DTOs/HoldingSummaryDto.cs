using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Summary data transfer object for investment holdings with current market values.
/// </summary>
public record HoldingSummaryDto
{
    /// <summary>
    /// Unique identifier for the holding.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Unique identifier for the security.
    /// </summary>
    public Guid SecurityId { get; init; }

    /// <summary>
    /// Security symbol.
    /// </summary>
    public string Symbol { get; init; } = string.Empty;

    /// <summary>
    /// Security name.
    /// </summary>
    public string SecurityName { get; init; } = string.Empty;

    /// <summary>
    /// Type of security (Stock, ETF, MutualFund, Bond, etc.).
    /// </summary>
    public SecurityType SecurityType { get; init; }

    /// <summary>
    /// Number of shares/units held.
    /// </summary>
    public decimal Shares { get; init; }

    /// <summary>
    /// Current price per share (from most recent price snapshot).
    /// </summary>
    public decimal? CurrentPrice { get; init; }

    /// <summary>
    /// Current total value of the holding (Shares * CurrentPrice).
    /// </summary>
    public decimal? CurrentValue { get; init; }

    /// <summary>
    /// Cost basis of the holding (total amount paid).
    /// </summary>
    public decimal CostBasis { get; init; }

    /// <summary>
    /// Unrealized gain/loss (CurrentValue - CostBasis).
    /// </summary>
    public decimal? UnrealizedGainLoss { get; init; }

    /// <summary>
    /// Unrealized gain/loss percentage ((CurrentValue - CostBasis) / CostBasis * 100).
    /// </summary>
    public decimal? UnrealizedGainLossPercent { get; init; }

    /// <summary>
    /// Gain/loss from price change since previous snapshot.
    /// </summary>
    public decimal? DayChange { get; init; }

    /// <summary>
    /// Day change percentage.
    /// </summary>
    public decimal? DayChangePercent { get; init; }

    /// <summary>
    /// Account name.
    /// </summary>
    public string AccountName { get; init; } = string.Empty;
}
