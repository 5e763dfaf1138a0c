/*
 * Plain data models for the financial reports: each class carries init-only values that a caller
 * fills in, lists that start empty rather than null, and a few read-only properties derived from
 * stored totals on every read. Totals are supplied by the caller and are never summed from the
 * line lists here, so lines and totals can disagree without any error. The detail models nest
 * three levels deep (month to section to category, category to subcategory, or payee to category)
 * and all end in the shared TransactionDetailData rows.
 */
using System;
using System.Collections.Generic;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>Data model for Profit &amp; Loss report.</summary>
public class ProfitLossReportData
{
    /// <summary>
    /// Default title; an initializer can override it because the property is init-only.
    /// </summary>
    public string Title { get; init; } = "Profit & Loss Statement";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<ReportLineItem> RevenueLines { get; init; } = [];
    public decimal TotalRevenue { get; init; }
    public List<ReportLineItem> CogsLines { get; init; } = [];
    public decimal TotalCogs { get; init; }
    /// <summary>
    /// Derived from the two stored totals, not from RevenueLines or CogsLines; for example, revenue
    /// 1000 and COGS 400 give 600.
    /// </summary>
    public decimal GrossProfit => TotalRevenue - TotalCogs;
    public List<ReportExpenseGroup> OperatingExpenseGroups { get; init; } = [];
    public decimal TotalOperatingExpenses { get; init; }
    /// <summary>
    /// Second step of the chain: gross profit 600 minus operating expenses 250 gives 350.
    /// </summary>
    public decimal OperatingIncome => GrossProfit - TotalOperatingExpenses;
    public List<ReportLineItem> OtherLines { get; init; } = [];
    public decimal TotalOther { get; init; }
    /// <summary>
    /// TotalOther is added, so net other expenses must be stored as a negative value: 350 plus -50
    /// gives 300.
    /// </summary>
    public decimal NetIncome => OperatingIncome + TotalOther;

    // Comparison-period data (null when no comparison period active)
    public DateTime? ComparisonStartDate { get; init; }
    public DateTime? ComparisonEndDate { get; init; }
    public string? ComparisonPeriodLabel { get; init; }
    /// <summary>
    /// This flag is stored separately from the nullable comparison values below, so it can be true
    /// while they are null, and false while they hold values.
    /// </summary>
    public bool ShowComparison { get; init; }
    public decimal? ComparisonTotalRevenue { get; init; }
    public decimal? ComparisonTotalCogs { get; init; }
    /// <summary>
    /// Null unless both inputs have values; for example, revenue 800 with null COGS gives null, and
    /// that null then carries into the comparison operating income and net income.
    /// </summary>
    public decimal? ComparisonGrossProfit
        => ComparisonTotalRevenue.HasValue && ComparisonTotalCogs.HasValue
            ? ComparisonTotalRevenue.Value - ComparisonTotalCogs.Value : null;
    public decimal? ComparisonTotalOperatingExpenses { get; init; }
    public decimal? ComparisonOperatingIncome
        => ComparisonGrossProfit.HasValue && ComparisonTotalOperatingExpenses.HasValue
            ? ComparisonGrossProfit.Value - ComparisonTotalOperatingExpenses.Value : null;
    public decimal? ComparisonTotalOther { get; init; }
    /// <summary>
    /// Has a value only when comparison revenue, COGS, operating expenses and other all have
    /// values.
    /// </summary>
    public decimal? ComparisonNetIncome
        => ComparisonOperatingIncome.HasValue && ComparisonTotalOther.HasValue
            ? ComparisonOperatingIncome.Value + ComparisonTotalOther.Value : null;
}

/// <summary>Data model for Schedule C report.</summary>
public class ScheduleCReportData
{
    public string Title { get; init; } = "Schedule C Report";
    public int TaxYear { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<ScheduleCLineData> IncomeLines { get; init; } = [];
    public decimal GrossIncome { get; init; }
    public List<ScheduleCLineData> ExpenseLines { get; init; } = [];
    public List<OtherExpenseData> OtherExpenses { get; init; } = [];
    public decimal TotalExpenses { get; init; }
    /// <summary>
    /// TotalExpenses is stored, not summed from ExpenseLines and OtherExpenses; income 5000 and
    /// expenses 3200 give 1800.
    /// </summary>
    public decimal NetProfit => GrossIncome - TotalExpenses;
}

/// <summary>Data model for Balance Sheet report.</summary>
public class BalanceSheetReportData
{
    public string Title { get; init; } = "Balance Sheet";
    public DateTime AsOfDate { get; init; }
    public List<ReportLineItem> AssetLines { get; init; } = [];
    public decimal TotalAssets { get; init; }
    public List<ReportLineItem> LiabilityLines { get; init; } = [];
    public decimal TotalLiabilities { get; init; }
    public List<ReportLineItem> EquityLines { get; init; } = [];
    public decimal TotalEquity { get; init; }
    /// <summary>
    /// Derived from the two stored totals; nothing here checks that it matches TotalAssets.
    /// </summary>
    public decimal TotalLiabilitiesAndEquity => TotalLiabilities + TotalEquity;
}

/// <summary>Data model for Cash Flow report.</summary>
public class CashFlowReportData
{
    public string Title { get; init; } = "Cash Flow Statement";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public decimal StartingBalance { get; init; }
    public List<ReportLineItem> IncomeItems { get; init; } = [];
    public List<ReportLineItem> ExpenseItems { get; init; } = [];
    public decimal TotalIncome { get; init; }
    public decimal TotalExpenses { get; init; }
    /// <summary>
    /// Derived from the two stored totals, while EndingBalance is stored on its own, so a start of
    /// 1000 with a net flow of 200 does not force an ending balance of 1200.
    /// </summary>
    public decimal NetCashFlow => TotalIncome - TotalExpenses;
    public decimal EndingBalance { get; init; }
}

/// <summary>Data model for Income vs Expense report.</summary>
public class IncomeVsExpenseReportData
{
    public string Title { get; init; } = "Income vs Expenses";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    /// <summary>
    /// Holds both the per-month summary rows and the nested detail groups.
    /// </summary>
    public List<MonthlyData> MonthlyData { get; init; } = [];
    public List<IncomeExpenseMonthDetailData> DetailGroups { get; init; } = [];
    public IncomeExpensePrintViewMode ViewMode { get; init; }
    public IncomeExpenseTransactionColumnSet TransactionColumnSet { get; init; }
    public decimal TotalIncome { get; init; }
    public decimal TotalExpenses { get; init; }
    public decimal NetAmount => TotalIncome - TotalExpenses;
}

/// <summary>
/// One month of detail, nested into sections, then categories, then transactions; Net is recomputed
/// from Income and Expenses, so income 900 and expenses 1100 give -200.
/// </summary>
public class IncomeExpenseMonthDetailData
{
    public string MonthLabel { get; init; } = string.Empty;
    public decimal Income { get; init; }
    public decimal Expenses { get; init; }
    public decimal Net => Income - Expenses;
    public int TransactionCount { get; init; }
    public List<IncomeExpenseSectionData> Sections { get; init; } = [];
}

public class IncomeExpenseSectionData
{
    public string SectionName { get; init; } = string.Empty;
    /// <summary>
    /// The income flag exists at both section and category level, and nothing here keeps a
    /// category's flag in step with its section's.
    /// </summary>
    public bool IsIncome { get; init; }
    public decimal Amount { get; init; }
    public int TransactionCount { get; init; }
    public List<IncomeExpenseCategoryData> Categories { get; init; } = [];
}

/// <summary>
/// Lowest grouping of the income and expense hierarchy; TransactionCount is stored and not derived
/// from the Transactions list.
/// </summary>
public class IncomeExpenseCategoryData
{
    public string CategoryName { get; init; } = string.Empty;
    public bool IsIncome { get; init; }
    public decimal Amount { get; init; }
    public int TransactionCount { get; init; }
    public List<TransactionDetailData> Transactions { get; init; } = [];
}

/// <summary>Data model for Spending by Category report.</summary>
public class SpendingByCategoryReportData
{
    public string Title { get; init; } = "Spending by Category";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<CategorySpendingData> Categories { get; init; } = [];
    public List<CategoryDetailGroupData> DetailGroups { get; init; } = [];
    public SpendingReportPrintViewMode ViewMode { get; init; }
    public SpendingTransactionColumnSet TransactionColumnSet { get; init; }
    public decimal TotalSpending { get; init; }
}

/// <summary>
/// Top level of the category hierarchy, holding its own amount, share and count beside the
/// subcategories that break it down.
/// </summary>
public class CategoryDetailGroupData
{
    public string Category { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
    public List<SubcategoryDetailData> Subcategories { get; init; } = [];
}

/// <summary>
/// Middle level of the category hierarchy; its amount, percentage and count are stored values, not
/// sums of its transactions.
/// </summary>
public class SubcategoryDetailData
{
    public string Subcategory { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
    public List<TransactionDetailData> Transactions { get; init; } = [];
}

/// <summary>
/// Shared leaf row for the income and expense, category and payee hierarchies; only Memo and
/// AccountName may be null.
/// </summary>
public class TransactionDetailData
{
    public string Payee { get; init; } = string.Empty;
    /// <summary>
    /// Stored as DateOnly, unlike the DateTime period bounds of the report models.
    /// </summary>
    public DateOnly Date { get; init; }
    public string? Memo { get; init; }
    public string? AccountName { get; init; }
    public decimal Amount { get; init; }
}

/// <summary>Data model for Spending by Payee report.</summary>
public class SpendingByPayeeReportData
{
    public string Title { get; init; } = "Spending by Payee";
    public string PeriodLabel { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public List<PayeeSpendingData> Payees { get; init; } = [];
    public List<PayeeDetailGroupData> DetailGroups { get; init; } = [];
    public SpendingReportPrintViewMode ViewMode { get; init; }
    public SpendingTransactionColumnSet TransactionColumnSet { get; init; }
    public decimal TotalSpending { get; init; }
}

/// <summary>
/// Flat summary row for one payee, with no nested data; the nested form is PayeeDetailGroupData.
/// </summary>
public class PayeeSpendingData
{
    public string Payee { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
}

/// <summary>
/// Top level of the payee hierarchy, whose categories each hold that payee's transactions.
/// </summary>
public class PayeeDetailGroupData
{
    public string Payee { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
    public List<PayeeCategoryDetailData> Categories { get; init; } = [];
}

/// <summary>
/// Middle level of the payee hierarchy: one category under one payee, with stored totals beside its
/// transaction list.
/// </summary>
public class PayeeCategoryDetailData
{
    public string Category { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
    public List<TransactionDetailData> Transactions { get; init; } = [];
}
