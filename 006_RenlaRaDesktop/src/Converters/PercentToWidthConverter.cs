/*
 * Turns a percentage into a length relative to a total width, clamped between zero and that total.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

public class PercentToWidthConverter : IValueConverter
{
    public static readonly PercentToWidthConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        double percent = 0;
        // The total defaults to 100 when the parameter is absent or unparsable, so the output is
        // then the percent clamped to 0 through 100.
        double total = 100;

        if (value is double d) percent = d;
        else if (value is decimal m) percent = (double)m;
        else if (value is int i) percent = i;

        // A string parameter is parsed with the current culture's number format.
        if (parameter is string strTotal && double.TryParse(strTotal, out var t))
            total = t;
        else if (parameter is double t2)
            total = t2;

        // For example, 150 percent of a total of 200 gives 300, which is clamped to 200, and -10
        // percent gives -20, which is clamped to 0.
        var width = (percent / 100.0) * total;
        return Math.Max(0.0, Math.Min(width, total));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
