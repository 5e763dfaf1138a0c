namespace RenlaRa.Desktop.ViewModels.Customers;

/// <summary>
/// Which customers the customer list shows.
/// </summary>
public enum CustomerFilter
{
    Active,
    Inactive,
    All
}

/// <summary>
/// Order of the customer list (SortOptions: "Name", "Last Invoice", "Outstanding Balance").
/// </summary>
public enum CustomerSort
{
    Name,
    LastInvoice,
    OutstandingBalance
}
