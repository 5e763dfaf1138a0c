namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>Which view of a spending report (by category or by payee) is printed.</summary>
public enum SpendingReportPrintViewMode
{
    Summary,
    Detail,
    Transactions
}

/// <summary>Columns printed for each transaction of a spending report.</summary>
public enum SpendingTransactionColumnSet
{
    DatePayeeAmount,
    DatePayeeMemoAmount,
    DatePayeeAccountMemoAmount
}

/// <summary>Which view of the income vs. expense report is printed.</summary>
public enum IncomeExpensePrintViewMode
{
    Summary,
    Detail,
    Transactions
}

/// <summary>Columns printed for each transaction of the income vs. expense report.</summary>
public enum IncomeExpenseTransactionColumnSet
{
    DatePayeeAmount,
    DatePayeeMemoAmount,
    DatePayeeAccountMemoAmount
}
