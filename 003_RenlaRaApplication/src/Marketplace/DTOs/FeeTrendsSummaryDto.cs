namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Fee totals of the fee trends page against gross sales, with the change from the prior period.
/// </summary>
public record FeeTrendsSummaryDto
{
    public decimal TotalFees { get; init; }
    public decimal TotalGross { get; init; }
    public decimal FeesAsPercentOfGross { get; init; }
    /// <summary>
    /// Null when the prior period had no gross sales.
    /// </summary>
    public decimal? PriorFeesAsPercentOfGross { get; init; }
    public decimal? TrendChangePercent { get; init; }

    /// <summary>The view's names for TotalGross and FeesAsPercentOfGross.</summary>
    public decimal GrossSales => TotalGross;
    public decimal EffectiveFeeRate => FeesAsPercentOfGross;
}
