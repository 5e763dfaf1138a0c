/*
 * Turns DateRangePreset values into display labels and into concrete date ranges based on the
 * machine's current date, and builds the dropdown list of presets split into groups by separator
 * entries. GetDateRange works out every range from DateTime.Today, using GetQuarterStart for
 * quarter starts. GetNullableDateRange wraps GetDateRange and returns an open (null, null) pair
 * for AllTime and Custom. BuildGroupedPresets fills the list in display order through AddPreset,
 * which takes each label from GetDisplayName, and AddSeparator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Desktop.ViewModels.Common;

/// <summary>
/// Item for grouped date range presets in a dropdown.
/// </summary>
public class DateRangePresetItem
{
    /// <summary>
    /// Left empty for separator entries.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;
    public DateRangePreset Preset { get; init; }
    /// <summary>
    /// Marks a divider row. Separator items leave Preset at the enum's default value, so consumers
    /// must check this flag before acting on Preset.
    /// </summary>
    public bool IsSeparator { get; init; }
}

/// <summary>
/// Extension methods for DateRangePreset.
/// </summary>
public static class DateRangePresetExtensions
{
    public static string GetDisplayName(this DateRangePreset preset)
    {
        // Any enum value without a label here falls back to its member name via ToString.
        return preset switch
        {
            DateRangePreset.Today => "Today",
            DateRangePreset.ThisWeek => "This Week",
            DateRangePreset.ThisMonth => "This Month",
            DateRangePreset.ThisMonthToDate => "This Month-to-date",
            DateRangePreset.LastMonth => "Last Month",
            DateRangePreset.NextMonth => "Next Month",
            DateRangePreset.ThisQuarter => "This Quarter",
            DateRangePreset.ThisQuarterToDate => "This Quarter-to-date",
            DateRangePreset.LastQuarter => "Last Quarter",
            DateRangePreset.ThisYear => "This Year",
            DateRangePreset.ThisYearToDate => "This Year-to-date",
            DateRangePreset.LastYear => "Last Year",
            DateRangePreset.Last30Days => "Last 30 Days",
            DateRangePreset.Last60Days => "Last 60 Days",
            DateRangePreset.Last90Days => "Last 90 Days",
            DateRangePreset.Last12Months => "Last 12 Months",
            DateRangePreset.Last24Months => "Last 24 Months",
            DateRangePreset.LastYearToDate => "Last Year-to-date",
            DateRangePreset.AllTime => "All Time",
            DateRangePreset.Custom => "Custom Range",
            _ => preset.ToString()
        };
    }

    /// <summary>
    /// Both ends are midnight dates, and the end date is inclusive (it is the last day, not the day
    /// after).
    /// </summary>
    public static (DateTime from, DateTime to) GetDateRange(this DateRangePreset preset)
    {
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);
        var quarterStart = GetQuarterStart(today);

        // ThisWeek runs Sunday to Saturday because DayOfWeek numbers Sunday as 0; on a Wednesday
        // (3) it gives today-3 to today+3. Month and quarter ends step forward and then back one
        // day, so ThisMonth in a 30-day month gives day 1 to day 30. Last30Days spans 31 calendar
        // days, since both today-30 and today are included. AllTime starts at DateTime.MinValue.
        // Custom and unknown values both default to one month back through today.
        return preset switch
        {
            DateRangePreset.Today => (today, today),
            DateRangePreset.ThisWeek => (today.AddDays(-(int)today.DayOfWeek), today.AddDays(6 - (int)today.DayOfWeek)),
            DateRangePreset.ThisMonth => (monthStart, monthStart.AddMonths(1).AddDays(-1)),
            DateRangePreset.ThisMonthToDate => (monthStart, today),
            DateRangePreset.LastMonth => (monthStart.AddMonths(-1), monthStart.AddDays(-1)),
            DateRangePreset.NextMonth => (monthStart.AddMonths(1), monthStart.AddMonths(2).AddDays(-1)),
            DateRangePreset.ThisQuarter => (quarterStart, quarterStart.AddMonths(3).AddDays(-1)),
            DateRangePreset.ThisQuarterToDate => (quarterStart, today),
            DateRangePreset.LastQuarter => (quarterStart.AddMonths(-3), quarterStart.AddDays(-1)),
            DateRangePreset.ThisYear => (new DateTime(today.Year, 1, 1), new DateTime(today.Year, 12, 31)),
            DateRangePreset.ThisYearToDate => (new DateTime(today.Year, 1, 1), today),
            DateRangePreset.LastYear => (new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year - 1, 12, 31)),
            DateRangePreset.Last30Days => (today.AddDays(-30), today),
            DateRangePreset.Last60Days => (today.AddDays(-60), today),
            DateRangePreset.Last90Days => (today.AddDays(-90), today),
            DateRangePreset.Last12Months => (today.AddMonths(-12), today),
            DateRangePreset.Last24Months => (today.AddMonths(-24), today),
            DateRangePreset.LastYearToDate => (new DateTime(today.Year - 1, 1, 1), today),
            DateRangePreset.AllTime => (DateTime.MinValue, today),
            DateRangePreset.Custom => (today.AddMonths(-1), today),
            _ => (today.AddMonths(-1), today)
        };
    }

    /// <summary>
    /// For AllTime and Custom, nulls stand for no bound; every other preset returns the same pair
    /// as GetDateRange.
    /// </summary>
    public static (DateTime? from, DateTime? to) GetNullableDateRange(this DateRangePreset preset)
    {
        if (preset == DateRangePreset.AllTime)
            return (null, null);
        if (preset == DateRangePreset.Custom)
            return (null, null); // For custom, caller should set both dates explicitly
        
        var (from, to) = preset.GetDateRange();
        return (from, to);
    }

    /// <summary>
    /// Builds five groups divided by four separators. Each of the 20 presets labelled in
    /// GetDisplayName appears exactly once, so the list has 24 items. Callers get a new list on
    /// every call.
    /// </summary>
    public static List<DateRangePresetItem> BuildGroupedPresets()
    {
        var items = new List<DateRangePresetItem>();
        
        // Today / This Period
        AddPreset(items, DateRangePreset.Today);
        AddPreset(items, DateRangePreset.ThisWeek);
        AddPreset(items, DateRangePreset.ThisMonth);
        AddPreset(items, DateRangePreset.ThisMonthToDate);
        AddSeparator(items);
        
        // Last Period
        AddPreset(items, DateRangePreset.LastMonth);
        AddPreset(items, DateRangePreset.LastQuarter);
        AddPreset(items, DateRangePreset.LastYear);
        AddSeparator(items);
        
        // Last N Days/Months
        AddPreset(items, DateRangePreset.Last30Days);
        AddPreset(items, DateRangePreset.Last60Days);
        AddPreset(items, DateRangePreset.Last90Days);
        AddPreset(items, DateRangePreset.Last12Months);
        AddPreset(items, DateRangePreset.Last24Months);
        AddSeparator(items);
        
        // This Year / Period
        AddPreset(items, DateRangePreset.ThisQuarter);
        AddPreset(items, DateRangePreset.ThisQuarterToDate);
        AddPreset(items, DateRangePreset.ThisYear);
        AddPreset(items, DateRangePreset.ThisYearToDate);
        AddPreset(items, DateRangePreset.LastYearToDate);
        AddSeparator(items);
        
        // Other
        AddPreset(items, DateRangePreset.NextMonth);
        AddPreset(items, DateRangePreset.AllTime);
        AddPreset(items, DateRangePreset.Custom);
        
        return items;
    }

    private static void AddPreset(List<DateRangePresetItem> items, DateRangePreset preset)
    {
        items.Add(new DateRangePresetItem 
        { 
            Preset = preset, 
            DisplayName = preset.GetDisplayName() 
        });
    }

    private static void AddSeparator(List<DateRangePresetItem> items)
    {
        items.Add(new DateRangePresetItem { IsSeparator = true, DisplayName = string.Empty });
    }

    private static DateTime GetQuarterStart(DateTime date)
    {
        var month = date.Month;
        // Integer division maps months 1–3 to 1, 4–6 to 4, 7–9 to 7 and 10–12 to 10; for month 8,
        // (7/3)=2, then 2*3+1=7.
        var quarterMonth = ((month - 1) / 3) * 3 + 1;
        return new DateTime(date.Year, quarterMonth, 1);
    }
}
