namespace RenlaRa.Desktop.Services.Reporting;

// ============================================================================
// Report view data models
//
// Input shapes consumed by the report PDF documents.
// ============================================================================

/// <summary>
/// Data transfer object for Net Worth Report PDF generation.
/// </summary>
public class NetWorthReportData
{
    public DateTime AsOfDate { get; init; }
    public decimal CurrentNetWorth { get; init; }
    public decimal ChangeAmount { get; init; }
    /// <summary>
    /// Shown as given, never recomputed from ChangeAmount and CurrentNetWorth.
    /// </summary>
    public decimal ChangePercent { get; init; }
    public List<ReportLineItem> AssetBreakdown { get; init; } = [];
    public List<ReportLineItem> LiabilityBreakdown { get; init; } = [];
    /// <summary>
    /// Totals are supplied by the caller and are not checked against the breakdown lists.
    /// </summary>
    public decimal TotalAssets { get; init; }
    public decimal TotalLiabilities { get; init; }
    public string Title { get; init; } = "Net Worth Report";
}

/// <summary>
/// Data transfer object for AR Aging Report PDF generation.
/// </summary>
public class ARAgingReportData
{
    public DateTime AsOfDate { get; init; }
    public List<CustomerAgingData> Customers { get; init; } = [];
    /// <summary>
    /// Bucket totals are supplied separately and are not summed from Customers, so the two can
    /// differ if the caller's figures differ.
    /// </summary>
    public AgingBucketTotals Totals { get; init; } = new();
    public string Title { get; init; } = "Accounts Receivable Aging";
}

/// <summary>
/// Data transfer object for 1099 Summary Report PDF generation.
/// </summary>
public class Vendor1099ReportData
{
    public int TaxYear { get; init; }
    public List<Vendor1099Data> Vendors { get; init; } = [];
    public decimal TotalPayments { get; init; }
    /// <summary>
    /// Defaults to 600 when the caller leaves it unset; Requires1099 on each vendor is supplied
    /// separately, not computed from this value.
    /// </summary>
    public decimal Threshold { get; init; } = 600m; // 1099 threshold
    public string Title { get; init; } = "1099 Vendor Summary";
}

/// <summary>
/// Data transfer object for Budget vs Actual Report PDF generation.
/// <see cref="TotalVariance"/> is derived from the two totals.
/// </summary>
public class BudgetVsActualReportData
{
    public string Title { get; init; } = "Budget vs Actual";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public decimal TotalBudgeted { get; init; }
    public decimal TotalActual { get; init; }
    /// <summary>
    /// Positive means under budget: a budget of 500 and actual spending of 650 gives -150.
    /// </summary>
    public decimal TotalVariance => TotalBudgeted - TotalActual;
    public List<BudgetCategoryData> Categories { get; init; } = [];
}

/// <summary>
/// Represents a single line item in a report.
/// </summary>
public class ReportLineItem
{
    public string Name { get; init; } = string.Empty;
    public decimal CurrentAmount { get; init; }
    public decimal? ComparisonAmount { get; init; }
    /// <summary>Whether this line should be rendered bold.</summary>
    public bool IsBold { get; init; }
    /// <summary>Indent level of the line.</summary>
    public int IndentLevel { get; init; }
}

/// <summary>
/// Schedule C report section data.
/// </summary>
public class ScheduleCLineData
{
    public string LineNumber { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}

/// <summary>
/// Schedule C other-expense detail row.
/// </summary>
public class OtherExpenseData
{
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}

/// <summary>
/// Monthly income/expense data for report charts.
/// </summary>
public class MonthlyData
{
    public string Month { get; init; } = string.Empty;
    public decimal Income { get; init; }
    public decimal Expenses { get; init; }
    public decimal Net => Income - Expenses;
}

/// <summary>
/// Category spending data for report charts.
/// </summary>
public class CategorySpendingData
{
    public string Category { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
}

/// <summary>
/// Per-customer aging data for AR report (days-past-due bands).
/// </summary>
public class CustomerAgingData
{
    public string CustomerName { get; init; } = string.Empty;
    public decimal Current { get; init; }
    public decimal Days1To30 { get; init; }
    public decimal Days31To60 { get; init; }
    public decimal Days61To90 { get; init; }
    public decimal Over90Days { get; init; }
    /// <summary>
    /// Computed each time from the five bands; for example, 100 + 50 + 0 + 25 + 0 = 175.
    /// </summary>
    public decimal Total => Current + Days1To30 + Days31To60 + Days61To90 + Over90Days;
}

/// <summary>
/// Aging bucket totals (summary row).
/// </summary>
public class AgingBucketTotals
{
    public decimal Current { get; init; }
    public decimal Days1To30 { get; init; }
    public decimal Days31To60 { get; init; }
    public decimal Days61To90 { get; init; }
    public decimal Over90Days { get; init; }
    public decimal Total => Current + Days1To30 + Days31To60 + Days61To90 + Over90Days;
}

/// <summary>
/// Per-vendor 1099 data.
/// </summary>
public class Vendor1099Data
{
    public string VendorName { get; init; } = string.Empty;
    public string? TaxId { get; init; }
    public decimal TotalPayments { get; init; }
    public bool Requires1099 { get; init; }
}

/// <summary>
/// Per-category budget-vs-actual data.
/// </summary>
public class BudgetCategoryData
{
    public string Category { get; init; } = string.Empty;
    public decimal Budgeted { get; init; }
    public decimal Actual { get; init; }
    public decimal Variance => Budgeted - Actual;
    /// <summary>
    /// A zero budget yields 0% instead of dividing by zero. Otherwise a budget of 200 with actual
    /// 150 gives 50 / 200 × 100 = 25.
    /// </summary>
    public decimal VariancePercent => Budgeted != 0 ? (Variance / Budgeted) * 100 : 0;
}
