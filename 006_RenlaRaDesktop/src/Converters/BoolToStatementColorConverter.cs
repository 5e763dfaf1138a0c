using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter that maps a boolean IsStatementMatch value
/// to a success brush if true, and a secondary text brush if false.
/// </summary>
public class BoolToStatementColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or non-bool value is treated as not matched.
        if (value is bool isMatch && isMatch)
        {
            return GetBrush("SemanticSuccessBrush");
        }

        return GetBrush("TextSecondaryBrush");
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // This returns null when the application or the resource is absent.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
