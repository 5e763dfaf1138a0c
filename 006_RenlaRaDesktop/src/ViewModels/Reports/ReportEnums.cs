namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// How the report gallery lays out its report cards.
/// </summary>
public enum ReportDisplayMode
{
    LargeCards,
    CompactCards,
    ListView,
    TextOnly
}

/// <summary>
/// Which view of a spending report (by category or by payee) is on screen.
/// </summary>
public enum SpendingReportViewMode
{
    Summary,
    Detail,
    Transactions
}

/// <summary>
/// Which view of the income vs. expense report is on screen.
/// </summary>
public enum IncomeExpenseViewMode
{
    Summary,
    Detail,
    Transactions
}

/// <summary>
/// Columns shown for each transaction in a report's transaction view.
/// </summary>
public enum TransactionColumnSet
{
    DatePayeeAmount,
    DatePayeeMemoAmount,
    DatePayeeAccountMemoAmount
}

/// <summary>
/// Which transactions a report's PDF lists: those of the view on screen, or all of them.
/// </summary>
public enum PdfTransactionScope
{
    MatchScreen,
    IncludeAll
}

/// <summary>
/// Which loans the loan detail report covers: mortgages, or the other loan types.
/// </summary>
public enum LoanDetailMode
{
    Mortgage,
    OtherLoan
}

/// <summary>
/// How the spending-by-category report groups categories: under their parents, or every category
/// on its own.
/// </summary>
public enum CategoryGroupingMode
{
    GroupByParent,
    ShowAll
}
