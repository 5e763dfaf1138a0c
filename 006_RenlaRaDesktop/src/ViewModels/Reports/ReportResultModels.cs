using RenlaRa.Domain.Tax;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Represents a line item in the Cash Flow report.
/// </summary>
public class CashFlowLineItem
{
    /// <summary>
    /// Category name (e.g., "Salary", "Rent & Utilities").
    /// </summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>
    /// Amount for this category.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Whether this is a subcategory (indented).
    /// </summary>
    public bool IsSubcategory { get; init; }
}

/// <summary>
/// Cash Flow report data.
/// </summary>
public class CashFlowData
{
    /// <summary>
    /// Starting cash balance for the period.
    /// </summary>
    public decimal StartingBalance { get; init; }

    /// <summary>
    /// Total income for the period.
    /// </summary>
    public decimal TotalIncome { get; init; }

    /// <summary>
    /// Total expenses for the period.
    /// </summary>
    public decimal TotalExpenses { get; init; }

    /// <summary>
    /// Net cash flow (income - expenses).
    /// </summary>
    public decimal NetCashFlow => TotalIncome - TotalExpenses;

    /// <summary>
    /// Ending cash balance for the period.
    /// </summary>
    public decimal EndingBalance { get; init; }

    /// <summary>
    /// Line items in the Income section.
    /// </summary>
    public List<CashFlowLineItem> IncomeItems { get; init; } = [];

    /// <summary>
    /// Line items in the Expenses section.
    /// </summary>
    public List<CashFlowLineItem> ExpenseItems { get; init; } = [];

    /// <summary>
    /// Period description for display.
    /// </summary>
    public string PeriodLabel { get; init; } = string.Empty;
}

/// <summary>
/// Net Worth report data point.
/// </summary>
public class NetWorthDataPoint
{
    /// <summary>
    /// Date for this data point.
    /// </summary>
    public DateTime Date { get; init; }

    /// <summary>
    /// Formatted date for display.
    /// </summary>
    public string DateLabel { get; init; } = string.Empty;

    /// <summary>
    /// Net worth value.
    /// </summary>
    public decimal NetWorth { get; init; }

    /// <summary>
    /// Total assets.
    /// </summary>
    public decimal Assets { get; init; }

    /// <summary>
    /// Total liabilities.
    /// </summary>
    public decimal Liabilities { get; init; }
}

/// <summary>
/// Net Worth asset/liability breakdown item.
/// </summary>
public class NetWorthBreakdownItem
{
    /// <summary>
    /// Account name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Amount.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Whether this is an asset (positive) or liability (negative shows as positive value).
    /// </summary>
    public bool IsAsset { get; init; }
}

/// <summary>
/// Net Worth report data.
/// </summary>
public class NetWorthReportData
{
    /// <summary>
    /// Current net worth.
    /// </summary>
    public decimal CurrentNetWorth { get; init; }

    /// <summary>
    /// Change amount from start to end of period.
    /// </summary>
    public decimal ChangeAmount { get; init; }

    /// <summary>
    /// Change percentage.
    /// </summary>
    public decimal ChangePercent { get; init; }

    /// <summary>
    /// Total assets.
    /// </summary>
    public decimal TotalAssets { get; init; }

    /// <summary>
    /// Total liabilities.
    /// </summary>
    public decimal TotalLiabilities { get; init; }

    /// <summary>
    /// Historical data points for charting.
    /// </summary>
    public List<NetWorthDataPoint> History { get; init; } = [];

    /// <summary>
    /// Asset breakdown by account.
    /// </summary>
    public List<NetWorthBreakdownItem> AssetBreakdown { get; init; } = [];

    /// <summary>
    /// Liability breakdown by account.
    /// </summary>
    public List<NetWorthBreakdownItem> LiabilityBreakdown { get; init; } = [];
}

/// <summary>
/// Represents a line item in the Schedule C report.
/// </summary>
public class ScheduleCLineItem
{
    /// <summary>
    /// Display line number, derived from the Schedule C line.
    /// </summary>
    public string LineNumberDisplay => Line.GetLineNumber().ToString();

    /// <summary>
    /// Description/name of the line item, derived from the Schedule C line.
    /// </summary>
    public string Description => Line.GetDisplayName();

    /// <summary>
    /// Amount aggregated to this line.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Number of transactions aggregated into this line.
    /// </summary>
    public int TransactionCount => Transactions.Count;

    /// <summary>
    /// Actual Schedule C line enum. Use this instead of parsing LineNumberDisplay.
    /// </summary>
    public ScheduleCLine Line { get; init; }

    /// <summary>
    /// Individual transaction details for drill-down.
    /// </summary>
    public List<ScheduleCTransactionDetail> Transactions { get; init; } = [];

    /// <summary>
    /// Whether this line has drill-down capability.
    /// </summary>
    public bool HasTransactions => TransactionCount > 0;

    /// <summary>
    /// Deduction percentage (for Line 24b: 50% or 100%).
    /// </summary>
    public decimal DeductiblePercentage { get; init; } = 100m;

    /// <summary>
    /// True if this is a calculated total line (not individually drillable).
    /// </summary>
    public bool IsSummaryLine => Line.IsSummaryLine();

    /// <summary>
    /// True if this line can be expanded to show transaction details.
    /// </summary>
    public bool IsClickable => HasTransactions && !IsSummaryLine;
}

/// <summary>
/// Transaction detail for Schedule C drill-down.
/// </summary>
public class ScheduleCTransactionDetail
{
    /// <summary>
    /// Transaction ID for navigation.
    /// </summary>
    public Guid TransactionId { get; init; }

    /// <summary>
    /// Transaction date.
    /// </summary>
    public DateTime Date { get; init; }

    /// <summary>
    /// Payee name.
    /// </summary>
    public string Payee { get; init; } = string.Empty;

    /// <summary>
    /// Category (for categorization/edit reference).
    /// </summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>
    /// Account name.
    /// </summary>
    public string AccountName { get; init; } = string.Empty;

    /// <summary>
    /// Transaction amount.
    /// </summary>
    public decimal Amount { get; init; }
}

/// <summary>
/// Schedule C category mapping for the mapping section.
/// </summary>
public class ScheduleCCategoryMapping
{
    /// <summary>
    /// Transaction category name.
    /// </summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>
    /// Mapped Schedule C line (null if unmapped).
    /// </summary>
    public ScheduleCLine? Line { get; init; }

    /// <summary>
    /// Total amount in this category.
    /// </summary>
    public decimal TransactionTotal { get; init; }

    /// <summary>
    /// Number of transactions in this category.
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// True if this category is mapped to a Schedule C line.
    /// </summary>
    public bool IsMapped => Line.HasValue;
}

/// <summary>
/// Other expense line item for categories that don't map to a specific Schedule C line.
/// </summary>
public class OtherExpenseItem
{
    /// <summary>
    /// Description (original transaction category name).
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Original transaction category.
    /// </summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>
    /// Amount aggregated to this line.
    /// </summary>
    public decimal Amount { get; init; }
}

/// <summary>
/// Schedule C report data.
/// </summary>
public class ScheduleCReportData
{
    /// <summary>
    /// Tax year of the report.
    /// </summary>
    public int TaxYear { get; init; }

    /// <summary>
    /// Gross income (Line 7).
    /// </summary>
    public decimal GrossIncome { get; init; }

    /// <summary>
    /// Total expenses (Line 28).
    /// </summary>
    public decimal TotalExpenses { get; init; }

    /// <summary>
    /// Net profit or loss (Line 31).
    /// </summary>
    public decimal NetProfit { get; init; }

    /// <summary>
    /// Income lines (1-7).
    /// </summary>
    public List<ScheduleCLineItem> IncomeLines { get; init; } = [];

    /// <summary>
    /// Expense lines (8-27).
    /// </summary>
    public List<ScheduleCLineItem> ExpenseLines { get; init; } = [];

    /// <summary>
    /// Unmapped transaction categories that don't map to any Schedule C line.
    /// </summary>
    public List<OtherExpenseItem> OtherExpenses { get; init; } = [];

    /// <summary>
    /// Groups of unmapped transactions by category for reconciliation.
    /// </summary>
    public List<UnmappedTransactionGroup> UnmappedGroups { get; init; } = [];

    /// <summary>
    /// Indicates if there are transactions that don't map to Schedule C lines.
    /// </summary>
    public bool HasUnmappedTransactions { get; init; }

    /// <summary>
    /// Count of transactions that don't map to Schedule C.
    /// </summary>
    public int UnmappedTransactionCount { get; init; }

    /// <summary>
    /// Total amount of transactions that don't map to Schedule C.
    /// </summary>
    public decimal UnmappedTransactionTotal { get; init; }
}

/// <summary>
/// Group of unmapped transactions by category.
/// </summary>
public class UnmappedTransactionGroup
{
    /// <summary>
    /// Original transaction category.
    /// </summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>
    /// Number of transactions in this category.
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Total amount for this category.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Reason this category is not mapped to Schedule C.
    /// </summary>
    public string Reason { get; init; } = string.Empty;
}

/// <summary>
/// Section types in the P&L report.
/// </summary>
public enum PLSectionType
{
    /// <summary>
    /// The declared order follows the P&amp;L statement from revenue down to other income and
    /// expenses.
    /// </summary>
    Revenue,
    CostOfGoodsSold,
    OperatingExpenses,
    OtherIncomeExpenses
}

/// <summary>
/// Extension methods for PLSectionType.
/// </summary>
public static class PLSectionTypeExtensions
{
    /// <summary>
    /// Titles are upper-case section headings for the report layout. An unlisted value falls back
    /// to the enum's own name instead of throwing.
    /// </summary>
    public static string GetDisplayName(this PLSectionType section) => section switch
    {
        PLSectionType.Revenue => "REVENUE",
        PLSectionType.CostOfGoodsSold => "COST OF GOODS SOLD",
        PLSectionType.OperatingExpenses => "OPERATING EXPENSES",
        PLSectionType.OtherIncomeExpenses => "OTHER INCOME/EXPENSES",
        _ => section.ToString()
    };
}

/// <summary>
/// Type of comparison period for P&L report.
/// </summary>
public enum PLComparisonType
{
    /// <summary>
    /// None means no comparison columns, so the comparison amounts on lines and sections stay null.
    /// </summary>
    None,
    PriorPeriod,
    SamePeriodLastYear,
    /// <summary>
    /// Budget compares against planned figures, not a date range, unlike the other choices.
    /// </summary>
    Budget,
    /// <summary>
    /// Custom is the only choice that uses the explicit StartDate and EndDate of
    /// ComparisonPeriodItem. The preset choices leave them null.
    /// </summary>
    Custom
}

/// <summary>
/// Extension methods for PLComparisonType.
/// </summary>
public static class PLComparisonTypeExtensions
{
    /// <summary>
    /// These names are the text shown for each comparison choice. An unlisted value falls back to
    /// the enum name.
    /// </summary>
    public static string GetDisplayName(this PLComparisonType type) => type switch
    {
        PLComparisonType.None => "No Comparison",
        PLComparisonType.PriorPeriod => "Prior Period",
        PLComparisonType.SamePeriodLastYear => "Same Period Last Year",
        PLComparisonType.Budget => "Budget",
        PLComparisonType.Custom => "Custom Period",
        _ => type.ToString()
    };
}

/// <summary>
/// A line item within a P&L section.
/// </summary>
public class PLLineItem
{
    /// <summary>
    /// Account name or subcategory name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Amount for the current period.
    /// </summary>
    public decimal CurrentAmount { get; init; }

    /// <summary>
    /// Amount for the comparison period (null if no comparison).
    /// </summary>
    public decimal? ComparisonAmount { get; init; }

    /// <summary>
    /// Percentage change from comparison to current period.
    /// </summary>
    public decimal? ChangePercent => ComparisonAmount is null or 0 ? null :
        (CurrentAmount - ComparisonAmount.Value) / Math.Abs(ComparisonAmount.Value) * 100;

    /// <summary>
    /// Subcategory name if this is a subcategory row (null for main category).
    /// </summary>
    public string? Subcategory { get; init; }

    /// <summary>
    /// Whether this is a subtotal row.
    /// </summary>
    public bool IsSubtotal { get; init; }

    /// <summary>
    /// Whether this is a section total row.
    /// </summary>
    public bool IsTotal { get; init; }

    /// <summary>
    /// Whether this is the grand total row (Net Income/Loss).
    /// </summary>
    public bool IsGrandTotal { get; init; }

    /// <summary>
    /// Indentation level for display (0=main, 1=subcategory).
    /// </summary>
    public int IndentLevel { get; init; }

    /// <summary>
    /// Contributing transactions for drill-down.
    /// </summary>
    public List<PLTransactionDetail> Transactions { get; init; } = [];

    /// <summary>
    /// Section this line belongs to.
    /// </summary>
    public PLSectionType SectionType { get; init; }

    /// <summary>
    /// Number of transactions contributing to this line.
    /// </summary>
    public int TransactionCount => Transactions.Count;

    /// <summary>
    /// Whether this line can be expanded for drill-down.
    /// </summary>
    public bool HasTransactions => TransactionCount > 0;

    /// <summary>
    /// Whether this is a selectable transaction row (not a total/subtotal).
    /// </summary>
    public bool IsClickable => HasTransactions && !IsSubtotal && !IsTotal && !IsGrandTotal;
}

/// <summary>
/// Transaction detail for drill-down.
/// </summary>
public class PLTransactionDetail
{
    /// <summary>
    /// Identifies the transaction for drill-down navigation from a P&amp;L line.
    /// </summary>
    public Guid TransactionId { get; init; }
    public DateTime Date { get; init; }
    public string Payee { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
    /// <summary>
    /// Signed transaction amount as it contributes to the line total.
    /// </summary>
    public decimal Amount { get; init; }
}

/// <summary>
/// A section of the P&L report (Revenue, COGS, etc.).
/// </summary>
public class PLSection
{
    /// <summary>
    /// Section type identifier.
    /// </summary>
    public PLSectionType SectionType { get; init; }

    /// <summary>
    /// Display title for the section.
    /// </summary>
    public string Title => SectionType.GetDisplayName();

    /// <summary>
    /// Total for the current period.
    /// </summary>
    public decimal CurrentTotal { get; init; }

    /// <summary>
    /// Total for the comparison period (null if no comparison).
    /// </summary>
    public decimal? ComparisonTotal { get; init; }

    /// <summary>
    /// Change percentage.
    /// </summary>
    public decimal? ChangePercent => ComparisonTotal is null or 0 ? null :
        (CurrentTotal - ComparisonTotal.Value) / Math.Abs(ComparisonTotal.Value) * 100;

    /// <summary>
    /// Line items in this section.
    /// </summary>
    public List<PLLineItem> LineItems { get; init; } = [];
}

/// <summary>
/// Profit & Loss report data structure.
/// </summary>
public class ProfitLossReportData
{
    /// <summary>
    /// Start date of the report period.
    /// </summary>
    public DateTime PeriodStart { get; init; }

    /// <summary>
    /// End date of the report period.
    /// </summary>
    public DateTime PeriodEnd { get; init; }

    /// <summary>
    /// Start date of the comparison period (null if no comparison).
    /// </summary>
    public DateTime? ComparisonPeriodStart { get; init; }

    /// <summary>
    /// End date of the comparison period (null if no comparison).
    /// </summary>
    public DateTime? ComparisonPeriodEnd { get; init; }

    /// <summary>
    /// Human-readable label for the comparison period (e.g., "vs Q3 2024").
    /// </summary>
    public string? ComparisonPeriodLabel { get; init; }

    /// <summary>
    /// Human-readable label for the current period (e.g., "Q4 2024").
    /// </summary>
    public string PeriodLabel { get; init; } = string.Empty;

    // Revenue section
    public PLSection RevenueSection { get; init; } = new();
    /// <summary>
    /// Stored separately from RevenueSection.CurrentTotal and never cross-checked. The derived
    /// profit and margin figures use only this value, so the builder must keep the two equal.
    /// </summary>
    public decimal TotalRevenue { get; init; }
    /// <summary>
    /// Null means no comparison period. The comparison subtotals and margins below become null
    /// whenever this is null.
    /// </summary>
    public decimal? ComparisonTotalRevenue { get; init; }

    // Cost of Goods Sold section
    public PLSection CogsSection { get; init; } = new();
    /// <summary>
    /// Drives GrossProfit and every margin below it. It is held apart from CogsSection and must
    /// match that section's total.
    /// </summary>
    public decimal TotalCogs { get; init; }
    /// <summary>
    /// Must be set together with ComparisonTotalRevenue. The comparison margin properties assume it
    /// is set whenever comparison revenue is positive.
    /// </summary>
    public decimal? ComparisonTotalCogs { get; init; }

    /// <summary>
    /// Gross Profit = Total Revenue - Total COGS
    /// </summary>
    public decimal GrossProfit => TotalRevenue - TotalCogs;
    /// <summary>
    /// Null unless both comparison inputs are present, so a partial comparison never produces a
    /// subtotal that is really just one side of the sum.
    /// </summary>
    public decimal? ComparisonGrossProfit => ComparisonTotalRevenue is not null && ComparisonTotalCogs is not null
        ? ComparisonTotalRevenue.Value - ComparisonTotalCogs.Value : null;

    /// <summary>
    /// Gross Margin Percentage = (Gross Profit / Revenue) * 100
    /// </summary>
    public decimal GrossMarginPercent => TotalRevenue > 0 ? (GrossProfit / TotalRevenue) * 100 : 0;
    /// <summary>
    /// The "is &gt; 0" pattern is false for null, so ComparisonTotalRevenue holding a value is
    /// proven before .Value is read. The null-forgiving on ComparisonGrossProfit relies on
    /// ComparisonTotalCogs also being set, because ComparisonGrossProfit is null whenever either
    /// input is null. If the revenue comparison is set but the COGS comparison is not, .Value on
    /// the null result throws InvalidOperationException.
    /// </summary>
    public decimal? ComparisonGrossMarginPercent => ComparisonTotalRevenue is > 0
        ? (ComparisonGrossProfit!.Value / ComparisonTotalRevenue.Value) * 100 : null;

    // Operating Expenses section
    public List<PLExpenseGroup> OperatingExpenseGroups { get; init; } = [];
    /// <summary>
    /// Not derived from OperatingExpenseGroups. If it differs from the sum of the group subtotals,
    /// operating income will not agree with the rows shown.
    /// </summary>
    public decimal TotalOperatingExpenses { get; init; }
    /// <summary>
    /// Must be set whenever comparison revenue is positive, or ComparisonOperatingMarginPercent
    /// throws.
    /// </summary>
    public decimal? ComparisonTotalOperatingExpenses { get; init; }

    /// <summary>
    /// Operating Income = Gross Profit - Total Operating Expenses
    /// </summary>
    public decimal OperatingIncome => GrossProfit - TotalOperatingExpenses;
    /// <summary>
    /// Chains on ComparisonGrossProfit, so it is null whenever revenue, COGS or operating expense
    /// comparison totals are missing.
    /// </summary>
    public decimal? ComparisonOperatingIncome => ComparisonGrossProfit is not null && ComparisonTotalOperatingExpenses is not null
        ? ComparisonGrossProfit.Value - ComparisonTotalOperatingExpenses.Value : null;

    /// <summary>
    /// Operating Margin Percentage = (Operating Income / Revenue) * 100
    /// </summary>
    public decimal OperatingMarginPercent => TotalRevenue > 0 ? (OperatingIncome / TotalRevenue) * 100 : 0;
    /// <summary>
    /// Like the gross margin, this reads ComparisonOperatingIncome!.Value after checking only
    /// revenue. It throws unless the revenue, COGS and operating expense comparison totals are all
    /// set. Example: revenue 1000, COGS 400, operating expenses 300 gives (600 - 300) / 1000 * 100
    /// = 30.
    /// </summary>
    public decimal? ComparisonOperatingMarginPercent => ComparisonTotalRevenue is > 0
        ? (ComparisonOperatingIncome!.Value / ComparisonTotalRevenue.Value) * 100 : null;

    // Other Income/Expenses section
    public PLSection OtherSection { get; init; } = new();
    /// <summary>
    /// Signed amount. Positive values raise net income and negative values lower it.
    /// </summary>
    public decimal TotalOther { get; init; }
    /// <summary>
    /// Must be set whenever comparison revenue is positive, or ComparisonNetMarginPercent throws.
    /// </summary>
    public decimal? ComparisonTotalOther { get; init; }

    /// <summary>
    /// Net Income = Operating Income + Total Other Income/Expenses
    /// </summary>
    public decimal NetIncome => OperatingIncome + TotalOther;
    /// <summary>
    /// TotalOther is added, not subtracted. Other expenses must therefore already be stored as
    /// negative amounts in TotalOther, and other income as positive.
    /// </summary>
    public decimal? ComparisonNetIncome => ComparisonOperatingIncome is not null && ComparisonTotalOther is not null
        ? ComparisonOperatingIncome.Value + ComparisonTotalOther.Value : null;

    /// <summary>
    /// Net Margin Percentage = (Net Income / Revenue) * 100
    /// </summary>
    public decimal NetMarginPercent => TotalRevenue > 0 ? (NetIncome / TotalRevenue) * 100 : 0;
    /// <summary>
    /// Reads ComparisonNetIncome!.Value after checking only revenue, so every comparison total down
    /// the chain, TotalOther included, must be set whenever ComparisonTotalRevenue is positive, or
    /// this throws.
    /// </summary>
    public decimal? ComparisonNetMarginPercent => ComparisonTotalRevenue is > 0
        ? (ComparisonNetIncome!.Value / ComparisonTotalRevenue.Value) * 100 : null;

    // Change percentages for summary rows
    public decimal? RevenueChangePercent => GetChangePercent(TotalRevenue, ComparisonTotalRevenue);
    /// <summary>
    /// Compares derived subtotals, so it is null if any of the inputs behind the comparison gross
    /// profit is missing.
    /// </summary>
    public decimal? GrossProfitChangePercent => GetChangePercent(GrossProfit, ComparisonGrossProfit);
    /// <summary>
    /// Null when the comparison operating income is null or exactly zero.
    /// </summary>
    public decimal? OperatingIncomeChangePercent => GetChangePercent(OperatingIncome, ComparisonOperatingIncome);
    /// <summary>
    /// A comparison net loss is divided by its absolute value. Going from -100 to 50 therefore
    /// shows +150%.
    /// </summary>
    public decimal? NetIncomeChangePercent => GetChangePercent(NetIncome, ComparisonNetIncome);

    /// <summary>
    /// Shared change formula for the summary rows. It matches the per-line and per-section
    /// ChangePercent properties, so a row and its total report change the same way.
    /// </summary>
    private static decimal? GetChangePercent(decimal current, decimal? comparison)
    {
        // A missing or zero comparison returns null, never zero, so the caller can show "no basis"
        // instead of a misleading 0% and no division by zero can occur. Example: current 200,
        // comparison 0 gives null; current 200, comparison 160 gives 25.
        if (comparison is null or 0)
            return null;
        // Divides by the absolute value so the sign of the result always follows the direction of
        // change, even when the comparison figure is negative. Example: current 50, comparison
        // -100 gives (50 - -100) / 100 * 100 = 150, an increase, where dividing by -100 would
        // report -150.
        return (current - comparison.Value) / Math.Abs(comparison.Value) * 100;
    }
}

/// <summary>
/// A group of related expense line items (e.g., all G&A expenses, all S&M expenses).
/// </summary>
public class PLExpenseGroup
{
    /// <summary>
    /// Display name for this expense group.
    /// </summary>
    public string GroupName { get; init; } = string.Empty;

    /// <summary>
    /// Line items in this expense group.
    /// </summary>
    public List<PLLineItem> Items { get; init; } = [];

    /// <summary>
    /// Subtotal for the current period.
    /// </summary>
    public decimal CurrentSubtotal => Items.Sum(i => i.CurrentAmount);

    /// <summary>
    /// Subtotal for the comparison period.
    /// </summary>
    public decimal? ComparisonSubtotal => Items.All(i => i.ComparisonAmount.HasValue)
        ? Items.Sum(i => i.ComparisonAmount!.Value)
        : null;
}

/// <summary>
/// Available comparison period types for the P&L report.
/// </summary>
public class ComparisonPeriodItem
{
    /// <summary>
    /// Type of comparison.
    /// </summary>
    public PLComparisonType Type { get; init; }

    /// <summary>
    /// Display text for the dropdown.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Start date for custom period (null for preset comparisons).
    /// </summary>
    public DateTime? StartDate { get; init; }

    /// <summary>
    /// End date for custom period (null for preset comparisons).
    /// </summary>
    public DateTime? EndDate { get; init; }
}

/// <summary>
/// Represents a comparison option for the comparative report.
/// </summary>
public class ComparisonOption
{
    /// <summary>
    /// Programmatic key identifying the option.
    /// </summary>
    public string Key { get; init; } = string.Empty;

    /// <summary>
    /// Display name for the dropdown.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Label shown above comparison column (e.g., "Prior Year", "Prior Period", "Budget").
    /// </summary>
    public string ColumnLabel { get; init; } = string.Empty;

    /// <summary>
    /// Returns the display name so a dropdown bound directly to these objects shows readable text.
    /// </summary>
    public override string ToString() => DisplayName;
}

/// <summary>
/// Represents a period column in the comparative report.
/// </summary>
public class PeriodColumn
{
    /// <summary>
    /// Column header label (e.g., "Jan 2026", "Q1 2026", "Total").
    /// </summary>
    public string Label { get; init; } = string.Empty;

    /// <summary>
    /// Period start date.
    /// </summary>
    public DateOnly StartDate { get; init; }

    /// <summary>
    /// Period end date.
    /// </summary>
    public DateOnly EndDate { get; init; }

    /// <summary>
    /// Whether this is the Total column.
    /// </summary>
    public bool IsTotal { get; init; }

    /// <summary>
    /// Width of the column group.
    /// </summary>
    public double GroupWidth { get; set; }

    /// <summary>
    /// Whether to show prior year comparison for this column.
    /// </summary>
    public bool ShowPriorYear { get; set; }

    /// <summary>
    /// Whether to show $ Change column for this period.
    /// </summary>
    public bool ShowDollarChange { get; set; }

    /// <summary>
    /// Whether to show % Change column for this period.
    /// </summary>
    public bool ShowPercentChange { get; set; }

    /// <summary>
    /// Whether to show % of Income column for this period.
    /// </summary>
    public bool ShowPercentOfIncome { get; set; }

    /// <summary>
    /// Header label for the comparison column (e.g., "PY", "Prior", or comparison name).
    /// </summary>
    public string ComparisonLabel { get; set; } = "PY";
}

/// <summary>
/// Represents a single line item row in the comparative report.
/// </summary>
public class ComparisonLineItem
{
    /// <summary>
    /// Display name (account name or section header text).
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Indent level for display (0=section header, 1=account line).
    /// </summary>
    public int IndentLevel { get; init; }

    /// <summary>
    /// Amounts per period column (current period).
    /// </summary>
    public List<decimal> PeriodAmounts { get; init; } = [];

    /// <summary>
    /// Amounts per period column (comparison period).
    /// </summary>
    public List<decimal> ComparisonAmounts { get; init; } = [];

    /// <summary>
    /// Cell groups containing comparison metrics per period column.
    /// </summary>
    public List<PeriodCellGroup> PeriodCellGroups { get; set; } = [];

    /// <summary>
    /// Whether this is a section header row (e.g., REVENUE, COGS).
    /// </summary>
    public bool IsSectionHeader { get; init; }

    /// <summary>
    /// Whether this is a subcategory group header row.
    /// </summary>
    public bool IsGroupHeader { get; init; }

    /// <summary>
    /// Whether this is a subtotal row (Gross Profit, Operating Income).
    /// </summary>
    public bool IsSubtotal { get; init; }

    /// <summary>
    /// Whether this is the grand total row (Net Income).
    /// </summary>
    public bool IsGrandTotal { get; init; }

    /// <summary>
    /// Whether this is a separator row (blank row between sections).
    /// </summary>
    public bool IsSeparator { get; init; }

    /// <summary>
    /// Which major section this row belongs to.
    /// </summary>
    public string? SectionKey { get; set; }

    /// <summary>
    /// Subcategory group identifier for collapsible grouping.
    /// </summary>
    public string? GroupKey { get; set; }

    /// <summary>
    /// Whether this row is hidden because its collapsible parent section is collapsed.
    /// </summary>
    public bool IsCollapsed { get; set; }
}

/// <summary>
/// Comparison metrics grouped by period column.
/// </summary>
public class PeriodCellGroup
{
    /// <summary>
    /// Current period amount.
    /// </summary>
    public decimal CurrentAmount { get; init; }

    /// <summary>
    /// Comparison amount for this period.
    /// </summary>
    public decimal PriorYearAmount { get; init; }

    /// <summary>
    /// Whether to display comparison cell.
    /// </summary>
    public bool ShowPriorYear { get; init; }

    /// <summary>
    /// Whether this is a data row (not header or separator).
    /// </summary>
    public bool IsDataRow { get; init; }

    /// <summary>
    /// Dollar change (current - comparison).
    /// </summary>
    public decimal DollarChange { get; init; }

    /// <summary>
    /// Percentage change ((current - comparison) / abs(comparison)).
    /// </summary>
    public decimal? PercentChange { get; init; }

    /// <summary>
    /// Percentage of total income ((current / total income) * 100).
    /// </summary>
    public decimal? PercentOfIncome { get; init; }

    /// <summary>
    /// Whether to show dollar change column.
    /// </summary>
    public bool ShowDollarChange { get; init; }

    /// <summary>
    /// Whether to show percentage change column.
    /// </summary>
    public bool ShowPercentChange { get; init; }

    /// <summary>
    /// Whether to show percentage of income column.
    /// </summary>
    public bool ShowPercentOfIncome { get; init; }

    /// <summary>
    /// Formatted current amount for display.
    /// </summary>
    public string FormattedCurrent => IsDataRow ? (CurrentAmount != 0 ? CurrentAmount.ToString("N2") : "—") : string.Empty;

    /// <summary>
    /// Formatted comparison amount for display.
    /// </summary>
    public string FormattedPriorYear => IsDataRow && ShowPriorYear ? (PriorYearAmount != 0 ? PriorYearAmount.ToString("N2") : "—") : string.Empty;

    /// <summary>
    /// Formatted dollar change for display.
    /// </summary>
    public string FormattedDollarChange => IsDataRow && ShowDollarChange ? (DollarChange != 0 ? DollarChange.ToString("N2") : "—") : string.Empty;

    /// <summary>
    /// Formatted percentage change for display.
    /// </summary>
    public string FormattedPercentChange => IsDataRow && ShowPercentChange ? (PercentChange.HasValue ? $"{PercentChange:N1}%" : "—") : string.Empty;

    /// <summary>
    /// Formatted percentage of income for display.
    /// </summary>
    public string FormattedPercentOfIncome => IsDataRow && ShowPercentOfIncome ? (PercentOfIncome.HasValue ? $"{PercentOfIncome:N1}%" : "—") : string.Empty;

    /// <summary>
    /// Whether current amount is negative (for conditional coloring).
    /// </summary>
    public bool IsCurrentNegative => CurrentAmount < 0;

    /// <summary>
    /// Whether comparison amount is negative (for conditional coloring).
    /// </summary>
    public bool IsPriorNegative => PriorYearAmount < 0;

    /// <summary>
    /// Whether dollar change is negative (for conditional coloring).
    /// </summary>
    public bool IsDollarChangeNegative => DollarChange < 0;

    /// <summary>
    /// Whether percentage change is negative (for conditional coloring).
    /// </summary>
    public bool IsPercentChangeNegative => (PercentChange ?? 0) < 0;
}

/// <summary>
/// Maps a PeriodDisplayType enum value to its user-friendly display name.
/// </summary>
public class PeriodDisplayItem
{
    /// <summary>
    /// The period display type enum value.
    /// </summary>
    public PeriodDisplayType Type { get; init; }

    /// <summary>
    /// User-friendly display name shown in ComboBox.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Returns the display name so the ComboBox shows it without an item template.
    /// </summary>
    public override string ToString() => DisplayName;
}
