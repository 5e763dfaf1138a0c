/*
 * Maps an integer confidence score to a brush in steps: 90 and above gives success, 70 to 89 the
 * accent, 50 to 69 the warning brush, and anything else tertiary text. Keys are resolved against
 * the current application's active theme variant, and a missing or non-brush resource yields null.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter that maps a categorization confidence score (0-100)
/// to the matching background brush resource.
/// </summary>
public class ConfidenceToBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed int matches, so decimal, double and null values fall through to the
        // tertiary brush.
        if (value is int confidence)
        {
            // The checks run from highest to lowest and the first match wins. For example, 75
            // fails the 90 check and passes the 70 check, giving the accent brush.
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

        // Also reached for scores below 50, including negative ones.
        return GetBrush("TextTertiaryBrush");
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // With no current application the nullable result is not true, so null is returned instead
        // of throwing.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
