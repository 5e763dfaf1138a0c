/*
 * Plain init-only data holders for the monthly view of the fee trends report: one summary object
 * with period totals and averages, plus a list of per-month rows. Each row carries gross sales,
 * fees split into five categories, a fee total, profit and margin, and optional change values
 * against another month.
 */
namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Monthly mode data for the Marketplace Fee Trends PDF report.
/// </summary>
public class MarketplaceFeeTrendsMonthlyReportData
{
    public string PeriodLabel { get; init; } = string.Empty;
    public List<FeeTrendsMonthlyRowData> Months { get; init; } = new();

    // Summary
    public decimal AvgMonthlyFees { get; init; }
    public decimal AvgFeePercent { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalGrossSales { get; init; }
    public decimal OverallFeePercent { get; init; }
    public int MonthCount { get; init; }
}

/// <summary>
/// One month's fee data for the monthly trends table.
/// </summary>
public class FeeTrendsMonthlyRowData
{
    public string Label { get; init; } = string.Empty;
    public decimal GrossSales { get; init; }
    public decimal ReferralFees { get; init; }
    public decimal FulfillmentFees { get; init; }
    public decimal AdvertisingFees { get; init; }
    public decimal StorageFees { get; init; }
    public decimal OtherFees { get; init; }
    public decimal TotalFees { get; init; }
    public decimal FeePercentOfGross { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }
    /// <summary>
    /// Nullable, so a row can carry no fee change at all rather than a zero change.
    /// </summary>
    public decimal? TotalFeesDelta { get; init; }
    public decimal? TotalFeesDeltaPercent { get; init; }
}
