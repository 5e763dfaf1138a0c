namespace RenlaRa.Desktop.Services.Reporting;

// ============================================================================
// Profit & Loss - Comparison report data
//
// Multi-period rows with optional comparison, change and percent-of-income
// columns.
// ============================================================================

/// <summary>
/// Data transfer object for Profit &amp; Loss Comparison report (multi-period, custom columns).
/// </summary>
public class ProfitLossComparisonReportData
{
    public string Title { get; init; } = "Profit & Loss - Comparison";
    public string PeriodType { get; init; } = "Monthly";
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }

    public List<ComparisonReportLine> Lines { get; init; } = [];
    /// <summary>
    /// One header per entry in each line's Amounts; the lists are matched by position.
    /// </summary>
    public List<string> ColumnHeaders { get; init; } = [];

    public bool ShowPriorYear { get; init; }
    public bool ShowDollarChange { get; init; }
    public bool ShowPercentChange { get; init; }
    public bool ShowPercentOfIncome { get; init; }
    /// <summary>
    /// Null when no comparison headers are supplied, even if ShowPriorYear is set.
    /// </summary>
    public List<string>? ComparisonColumnHeaders { get; init; }
}

/// <summary>
/// One row in the comparison report, with data for multiple periods and optional deltas.
/// </summary>
public class ComparisonReportLine
{
    public string Name { get; init; } = string.Empty;
    public List<decimal> Amounts { get; init; } = [];
    public int IndentLevel { get; init; }
    public bool IsSectionHeader { get; init; }
    public bool IsSubtotal { get; init; }
    public bool IsGrandTotal { get; init; }
    /// <summary>
    /// The optional lists are null when that column is not included; their entries line up by index
    /// with Amounts.
    /// </summary>
    public List<decimal>? ComparisonAmounts { get; init; }
    public List<decimal>? DollarChanges { get; init; }
    /// <summary>
    /// Null entries inside the list mark periods with no percentage, which FormatPercent prints as
    /// a dash.
    /// </summary>
    public List<decimal?>? PercentChanges { get; init; }
    public List<decimal?>? PercentOfIncomes { get; init; }
}
