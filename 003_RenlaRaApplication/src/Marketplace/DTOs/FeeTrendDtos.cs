using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Fee trend analysis showing how individual fee categories evolve period-over-period.
/// </summary>
public record FeeTrendCardDto
{
    public string FeeCategory { get; init; } = string.Empty;
    public SettlementLineCategory LineCategory { get; init; }
    public decimal CurrentPeriodTotal { get; init; }
    public decimal PercentOfGross { get; init; }
    /// <summary>
    /// Null marks that no prior period exists, which is different from a prior total of zero.
    /// </summary>
    public decimal? PriorPeriodTotal { get; init; }
    /// <summary>
    /// Stays null whenever the prior total is null, so a missing comparison is never shown as zero.
    /// </summary>
    public decimal? ChangePercent { get; init; }
    /// <summary>
    /// Defaults to "flat" when no direction is assigned.
    /// </summary>
    public string TrendDirection { get; init; } = "flat";
    public bool HasSufficientData { get; init; }
}

/// <summary>
/// Side-by-side effective fee rate comparison across marketplace platforms.
/// </summary>
public record PlatformFeeComparisonDto
{
    public string PlatformName { get; init; } = string.Empty;
    public MarketplacePlatform Platform { get; init; }
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal EffectiveFeeRate { get; init; }
    /// <summary>
    /// Null when no prior period exists to compare against.
    /// </summary>
    public decimal? PriorEffectiveFeeRate { get; init; }
    public decimal? RateChangePercent { get; init; }
}
