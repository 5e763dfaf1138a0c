using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shared value converters for the payee search / management screens.
/// </summary>
public static class PayeeConverters
{
    /// <summary>Bool → opacity.</summary>
    public static readonly IValueConverter BoolToOpacity = new BoolToOpacityConverter();

    /// <summary>
    /// Bool → tooltip string for the Hide/Unhide toggle.
    /// </summary>
    public static readonly IValueConverter BoolToHideToggleTip =
        new BoolToHideToggleTipConverter();

    /// <summary>
    /// Bool to icon symbol for the Hide/Unhide toggle.
    /// </summary>
    public static readonly IValueConverter BoolToHideSymbol =
        new BoolToHideSymbolConverter();
}

/// <summary>
/// Converts two double values to a percentage width. First value is percentage (0-100), second is container width.
/// </summary>
public class PercentageToWidthConverter : IMultiValueConverter, IValueConverter
{
    /// <summary>
    /// values[0] is the percentage (0–100) and values[1] is the container width; fewer than two
    /// values gives a zero width.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count < 2)
        {
            return 0d;
        }

        var percentage = ParsePercentage(values[0]);
        // Widths that are not double or int, including unset values before layout, fall back to
        // 200.
        var containerWidth = values[1] switch
        {
            double d => d,
            int i => i,
            _ => 200d
        };

        return CalculateWidth(percentage, containerWidth);
    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var percentage = ParsePercentage(value);
        // Single-value form takes the width from the converter parameter; a numeric string is
        // parsed with the current culture, and anything else uses 200.
        var estimatedWidth = parameter switch
        {
            double d => d,
            int i => i,
            string s when double.TryParse(s, out var w) => w,
            _ => 200d
        };
        return CalculateWidth(percentage, estimatedWidth);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Unsupported types, such as strings or float, count as 0%.
    /// </summary>
    private static double ParsePercentage(object? value) => value switch
    {
        int i => i,
        double d => d,
        decimal m => (double)m,
        _ => 0d
    };

    private static double CalculateWidth(double percentage, double containerWidth)
    {
        // Clamping keeps the bar inside its container, e.g. 150% at width 200 gives 200, and -5%
        // gives 0.
        percentage = Math.Max(0d, Math.Min(100d, percentage));
        return percentage / 100 * containerWidth;
    }
}
