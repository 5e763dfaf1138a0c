namespace RenlaRa.Desktop.Services.Reporting;

// ============================================================================
// Spending Trends report data
//
// Each month row carries a display label, its total spending and its
// change percent.
// ============================================================================

/// <summary>
/// Input data for the Spending Trends PDF — month-by-month total spending
/// across the selected date range, with summary metrics.
/// </summary>
public class SpendingTrendsReportData
{
    public string Title { get; init; } = "Spending Trends";
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<SpendingTrendsMonthData> MonthlyRows { get; init; } = [];
    /// <summary>
    /// Total and average are supplied by the caller, not derived from MonthlyRows.
    /// </summary>
    public decimal TotalSpending { get; init; }
    public decimal MonthlyAverage { get; init; }
}

/// <summary>
/// One month's spending.
/// </summary>
public class SpendingTrendsMonthData
{
    public string MonthLabel { get; init; } = string.Empty;
    public decimal TotalAmount { get; init; }
    /// <summary>
    /// Taken as given; the month rows carry no rule for what the first month's value should be.
    /// </summary>
    public decimal ChangePercent { get; init; }
}
