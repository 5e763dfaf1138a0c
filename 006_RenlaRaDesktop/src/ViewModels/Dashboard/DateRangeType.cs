namespace RenlaRa.Desktop.ViewModels.Dashboard;

/// <summary>
/// The dashboard's date range choices; GetDateRange turns each into its dates.
/// </summary>
public enum DateRangeType
{
    ThisMonth,
    LastMonth,
    Last30Days,
    Last90Days,
    ThisYear,
    LastYear
}
