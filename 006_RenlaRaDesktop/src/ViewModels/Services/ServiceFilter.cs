namespace RenlaRa.Desktop.ViewModels.Services;

/// <summary>
/// Which services the services list shows; the list opens on Active, the default of the Filter field.
/// </summary>
public enum ServiceFilter
{
    Active,
    Inactive,
    All
}

/// <summary>
/// Order of the services list, in the order of ServicesViewModel.SortOptions.
/// </summary>
public enum ServiceSort
{
    Name,
    Rate,
    UsageCount,
    RateType
}
