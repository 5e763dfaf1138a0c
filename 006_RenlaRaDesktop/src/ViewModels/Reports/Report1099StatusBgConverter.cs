/*
 * Picks the muted background brush for a 1099 status cell. A boxed true gives the success brush,
 * and any other value (false, null or another type) gives the warning brush. The brush is looked
 * up in the running application's resources for its current theme variant, and null is returned
 * when there is no application or no matching resource.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System.Globalization;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class Report1099StatusBgConverter : IValueConverter
{
    public static readonly Report1099StatusBgConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = value is true ? "SemanticSuccessMutedBrush" : "SemanticWarningMutedBrush";
        if (Avalonia.Application.Current?.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var res) == true)
            return res as IBrush;
        return null;
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
