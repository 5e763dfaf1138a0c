namespace RenlaRa.Desktop.ViewModels.Common;

/// <summary>
/// The named date ranges the date pickers, filters and the default-range setting offer;
/// DateRangePresetExtensions turns each into its dates and display name.
/// </summary>
public enum DateRangePreset
{
    Today,
    ThisWeek,
    ThisMonth,
    ThisMonthToDate,
    LastMonth,
    NextMonth,
    ThisQuarter,
    ThisQuarterToDate,
    LastQuarter,
    ThisYear,
    ThisYearToDate,
    LastYear,
    Last30Days,
    Last60Days,
    Last90Days,
    Last12Months,
    Last24Months,
    LastYearToDate,
    AllTime,
    Custom
}
