using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a categorization confidence score (0.0 to 1.0) to a semantic brush color.
/// Uses semantic status tokens from the design system.
/// 
/// High confidence (0.9+): Success (green)
/// Good confidence (0.7-0.89): Info (blue)
/// Moderate confidence (0.5-0.69): Warning (amber)
/// Low confidence (below 0.5): Neutral (gray)
/// </summary>
public class ConfidenceToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed double is read; a float, decimal or null skips every band and gets gray.
        if (value is double confidence)
        {
            // Bands are checked from the top down with >=, so each lower bound is inclusive: 0.9
            // is green, 0.8999 is blue, 0.7 is blue, 0.5 is amber. Values above 1.0 stay green,
            // and negatives and NaN fall to gray.
            if (confidence >= 0.9)
            {
                // High confidence -> Success (green)
                return GetBrush("SemanticSuccessBrush") ?? new SolidColorBrush(Color.Parse("#10B981"));
            }
            else if (confidence >= 0.7)
            {
                // Good confidence -> Info (blue)
                return GetBrush("SemanticInfoBrush") ?? new SolidColorBrush(Color.Parse("#3B82F6"));
            }
            else if (confidence >= 0.5)
            {
                // Moderate confidence -> Warning (amber)
                return GetBrush("SemanticWarningBrush") ?? new SolidColorBrush(Color.Parse("#F59E0B"));
            }
            else
            {
                // Low confidence -> Neutral (gray)
                return GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"));
            }
        }

        // Non-double input gets the same gray as low confidence, so a missing score looks the same
        // as a weak one.
        return GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Resolves through the active theme variant; a non-brush resource under the key gives
        // null, and the caller then uses its hex fallback.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
