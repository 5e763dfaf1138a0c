namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// How a recurring invoice schedule ends: never, on a date, or after a number of invoices.
/// </summary>
public enum RecurringEndType
{
    Never,
    OnDate,
    AfterOccurrences
}

/// <summary>
/// Status filter of the recurring invoices list, in the order of FilterOptions.
/// </summary>
public enum RecurringInvoiceFilter
{
    All,
    Active,
    Paused,
    Completed,
    Cancelled
}

/// <summary>
/// Order of the recurring invoices list, in the order of SortOptions ("Next Date" first).
/// </summary>
public enum RecurringInvoiceSort
{
    NextGenerationDate,
    Customer,
    AmountHighest,
    AmountLowest,
    DateCreated,
    Name
}
