/*
 * Turns a schedule frequency into a unit label for display only; the conversion runs one way, so a
 * binding that uses it must not write back.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// The unit an "every N ..." interval counts in for a schedule frequency, e.g. Monthly gives "month(s)".
/// </summary>
public class FrequencyUnitConverter : IValueConverter
{
    public static readonly FrequencyUnitConverter Instance = new();

    /// <summary>
    /// Weekly and BiWeekly both give "week(s)"; null or any unlisted value gives an empty string
    /// rather than null, so the label just stays blank.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            ScheduleFrequency.Daily => "day(s)",
            ScheduleFrequency.Weekly or ScheduleFrequency.BiWeekly => "week(s)",
            ScheduleFrequency.Monthly => "month(s)",
            ScheduleFrequency.Quarterly => "quarter(s)",
            ScheduleFrequency.Annually => "year(s)",
            _ => string.Empty
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
