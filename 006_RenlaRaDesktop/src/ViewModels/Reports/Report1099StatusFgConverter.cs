/*
 * Chooses the foreground brush for a 1099 status cell. True maps to the success brush and every
 * other value maps to the warning brush, both resolved under the application's active theme
 * variant; null is returned when the lookup fails.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System.Globalization;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class Report1099StatusFgConverter : IValueConverter
{
    public static readonly Report1099StatusFgConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = value is true ? "SemanticSuccessBrush" : "SemanticWarningBrush";
        if (Avalonia.Application.Current?.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var res) == true)
            return res as IBrush;
        return null;
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
