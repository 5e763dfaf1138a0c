namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// The filter a chip in the transaction filter bar stands for.
/// </summary>
public enum FilterType
{
    Search,
    Account,
    Category,
    Payee,
    Status,
    DateRange,
    Amount,
    Type,
    Tag,
    Uncategorized,
    AISuggestion,
    Attachment,
    CategoryMethod
}

/// <summary>
/// Whether the transaction list shows every transaction, only income or only expenses.
/// </summary>
public enum TransactionTypeFilter
{
    All,
    IncomeOnly,
    ExpenseOnly
}
