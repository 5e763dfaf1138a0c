/*
 * Picks the theme's success or error brush for a bool validity flag. It uses fixed fallback colors
 * when the key is not found, and a neutral color for non-bool input.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

public class BoolToValidationBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool isValid)
        {
            var resourceKey = isValid ? "SemanticSuccessBrush" : "SemanticErrorBrush";

            if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
            {
                // A resource found under the key but not of type IBrush returns null here; the
                // fallback colors below apply only when the key is missing.
                return resource as Avalonia.Media.IBrush;
            }

            // Fallback colors
            var fallbackColor = isValid ? "#10B981" : "#EF4444";
            return new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(fallbackColor));
        }

        // Default to neutral gray if value is not a bool
        return new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#94A3B8"));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
