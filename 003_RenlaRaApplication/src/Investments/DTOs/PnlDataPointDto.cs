namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Represents a single data point in portfolio value over time.
/// </summary>
public record PnlDataPointDto
{
    public DateTime Date { get; init; }
    public decimal MarketValue { get; init; }
    public decimal PnlAmount { get; init; }
    public decimal PnlPercent { get; init; }
}

/// <summary>
/// Summary statistics for portfolio PnL.
/// </summary>
public record PnlSummaryDto
{
    public decimal CurrentTotalPnl { get; init; }
    public decimal CurrentTotalPnlPercent { get; init; }
    public decimal TotalCostBasis { get; init; }
    public decimal PeakPnl { get; init; }
    /// <summary>
    /// If never set, this stays DateTime.MinValue rather than null, so it cannot by itself show
    /// that no peak exists.
    /// </summary>
    public DateTime PeakPnlDate { get; init; }
    public decimal TroughPnl { get; init; }
    /// <summary>
    /// The same applies here: unset means zero PnL on DateTime.MinValue.
    /// </summary>
    public DateTime TroughPnlDate { get; init; }
}
