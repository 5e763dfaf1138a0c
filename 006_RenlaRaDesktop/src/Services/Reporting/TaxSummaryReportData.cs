namespace RenlaRa.Desktop.Services.Reporting;

// ============================================================================
// Tax Summary report data
//
// Each category row carries its name, an optional schedule line, its share
// of the total, and its deductible percent.
// ============================================================================

/// <summary>
/// Input data for the Tax Summary PDF.
/// </summary>
public class TaxSummaryReportData
{
    public string Title { get; init; } = "Tax Summary";
    public int TaxYear { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<TaxSummaryCategoryData> DeductibleCategories { get; init; } = [];
    public List<TaxSummaryCategoryData> OtherCategories { get; init; } = [];
    public decimal TotalIncome { get; init; }
    public decimal TotalDeductibleExpenses { get; init; }
    public decimal TotalOtherExpenses { get; init; }
    /// <summary>
    /// Supplied by the caller and not recomputed from income minus the expense totals.
    /// </summary>
    public decimal EstimatedNetProfit { get; init; }
}

/// <summary>
/// One row of the Tax Summary report — a tax category, its share,
/// and its schedule line (null when the category has no schedule mapping).
/// </summary>
public class TaxSummaryCategoryData
{
    public string CategoryName { get; init; } = string.Empty;
    /// <summary>
    /// A null schedule line means the category has no schedule mapping.
    /// </summary>
    public string? ScheduleCLine { get; init; }
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    /// <summary>
    /// Defaults to 100 when unset, meaning the category is treated as fully deductible.
    /// </summary>
    public decimal DeductiblePercent { get; init; } = 100m;
}
