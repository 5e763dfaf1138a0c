namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Report-specific view modes for financial reports (BalanceSheet, IncomeStatement)
/// </summary>
public enum GroupedReportViewMode
{
    /// <summary>
    /// Show all allocation rows with account details
    /// </summary>
    Detail,

    /// <summary>
    /// Show parent category totals, hide individual account allocation rows
    /// </summary>
    Summary,

    /// <summary>
    /// Show only parent category totals with no drill-down
    /// </summary>
    SummaryOnly
}
