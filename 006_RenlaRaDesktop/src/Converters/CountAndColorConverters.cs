using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// A colour written as text ("#22C55E", "Orange") to a Color; text that does not parse gives
/// transparent.
/// </summary>
public class StringToColorConverter : IValueConverter
{
    public static readonly StringToColorConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text && Color.TryParse(text, out var color) ? color : Colors.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// A count above zero in the warning colour, zero or less in the primary text colour.
/// </summary>
public class PositiveToWarningConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int count && count > 0
            ? ThemeResources.Brush("SemanticWarningBrush", "#F59E0B")
            : ThemeResources.Brush("TextPrimaryBrush", "#E6EDF3");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// A count above zero in the error colour, zero or less in the primary text colour.
/// </summary>
public class PositiveToErrorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int count && count > 0
            ? ThemeResources.Brush("SemanticErrorBrush", "#EF4444")
            : ThemeResources.Brush("TextPrimaryBrush", "#E6EDF3");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// A message in the error colour when the flag is true, the secondary text colour when not.
/// </summary>
public class BoolToErrorBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticErrorBrush", "#EF4444")
            : ThemeResources.Brush("TextSecondaryBrush", "#8B949E");

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
