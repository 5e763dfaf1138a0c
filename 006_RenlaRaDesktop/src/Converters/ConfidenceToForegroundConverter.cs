/*
 * Maps an integer confidence score to a foreground brush using the same steps as the background
 * converter: at least 90 gives success, at least 70 the accent, at least 50 the warning brush, and
 * the rest tertiary text. Lookups use the active theme variant and yield null when the resource is
 * absent.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter that maps a categorization confidence score (0-100)
/// to the matching foreground brush resource.
/// </summary>
public class ConfidenceToForegroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-int values, such as a double score or null, skip the bands and get the tertiary
        // brush.
        if (value is int confidence)
        {
            // Thresholds are inclusive lower bounds checked in descending order, so exactly 90
            // gives success and 89 gives the accent brush.
            if (confidence >= 90)
            {
                return GetBrush("SemanticSuccessBrush");
            }
            if (confidence >= 70)
            {
                return GetBrush("AccentPrimaryBrush");
            }
            if (confidence >= 50)
            {
                return GetBrush("SemanticWarningBrush");
            }
        }

        return GetBrush("TextTertiaryBrush");
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // A null current application makes the comparison false, so no exception is thrown and
        // null is returned.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
