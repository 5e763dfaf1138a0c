/*
 * Defines immutable records for a fee trends report: a report carries a date range, a list of
 * per-month fee entries and an optional period summary. All properties are init-only, so values
 * are fixed once an object initializer sets them.
 */
namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Monthly Amazon fee trend entry with category breakdown.</summary>
public partial record MonthlyFeeTrendDto
{
    public int Year { get; init; }
    public int Month { get; init; }
    /// <summary>
    /// Starts as null with the nullable warning suppressed, so the compiler will not force callers
    /// to set it; whoever creates an entry must assign it.
    /// </summary>
    public string Label { get; init; } = null!;

    // Category breakdown
    public decimal GrossSales { get; init; }
    public decimal ReferralFees { get; init; }
    public decimal FulfillmentFees { get; init; }
    public decimal AdvertisingFees { get; init; }
    public decimal StorageFees { get; init; }
    public decimal OtherFees { get; init; }
    public decimal TotalFees { get; init; }
    
    // Derived
    public decimal FeePercentOfGross { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }

    // Deltas vs prior month
    public decimal? TotalFeesDelta { get; init; }
    public decimal? TotalFeesDeltaPercent { get; init; }
    public decimal? FeePercentDelta { get; init; }
}

/// <summary>Aggregate summary across the full period.</summary>
public record FeeTrendSummaryDto
{
    public decimal AvgMonthlyFees { get; init; }
    public decimal AvgFeePercent { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalGrossSales { get; init; }
    public decimal OverallFeePercent { get; init; }
    public int MonthCount { get; init; }
}

/// <summary>Full fee trends report.</summary>
public record FeeTrendsReportDto
{
    /// <summary>
    /// Defaults to an empty array, so an unset list enumerates as empty instead of null.
    /// </summary>
    public IReadOnlyList<MonthlyFeeTrendDto> Months { get; init; } = Array.Empty<MonthlyFeeTrendDto>();
    public FeeTrendSummaryDto? Summary { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }
}
