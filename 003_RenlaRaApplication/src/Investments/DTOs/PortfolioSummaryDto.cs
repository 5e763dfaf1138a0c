using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Portfolio totals, allocation by security type and the largest positions.
/// </summary>
public record PortfolioSummaryDto
{
    public decimal TotalValue { get; init; }
    public decimal TotalCostBasis { get; init; }
    public decimal TotalUnrealizedGainLoss { get; init; }
    public decimal TotalUnrealizedGainLossPercent { get; init; }
    public decimal DayChange { get; init; }
    public decimal DayChangePercent { get; init; }
    public int HoldingsCount { get; init; }
    public List<AssetAllocationDto> AssetAllocation { get; init; } = [];
    public List<TopHoldingDto> TopHoldings { get; init; } = [];
}

/// <summary>
/// Share of the portfolio's value held in one security type.
/// </summary>
public record AssetAllocationDto
{
    public SecurityType Type { get; init; }
    public string TypeName { get; init; } = string.Empty;
    public decimal Value { get; init; }
    public decimal Percentage { get; init; }
}

/// <summary>
/// One of the largest positions by current value.
/// </summary>
public record TopHoldingDto
{
    public string Symbol { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public decimal Value { get; init; }
    public decimal Percentage { get; init; }
    public decimal? GainLossPercent { get; init; }
}
