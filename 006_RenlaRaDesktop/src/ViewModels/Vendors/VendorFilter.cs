namespace RenlaRa.Desktop.ViewModels.Vendors;

/// <summary>
/// Which vendors the vendor list shows.
/// </summary>
public enum VendorFilter
{
    All,
    Active,
    Inactive,
    Eligible1099,
    MissingTaxId
}

/// <summary>
/// Order of the vendor list (SortOptions: "Name", "YTD Payments", "Last Payment").
/// </summary>
public enum VendorSort
{
    Name,
    YtdPayments,
    LastPayment
}
