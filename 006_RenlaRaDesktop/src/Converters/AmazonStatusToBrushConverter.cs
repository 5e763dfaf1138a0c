/*
 * Maps an AmazonMatchStatus to a brush for status badges. It takes the brush stored under a theme
 * resource key for the active theme variant, and falls back to a fixed color when that lookup
 * yields nothing. Dismissed, any unlisted status and any non-status input all share the
 * TextTertiaryBrush key and the same fallback color. Conversion is one-way.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts an AmazonMatchStatus to a brush color for status badges.
/// </summary>
public class AmazonStatusToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is AmazonMatchStatus status)
        {
            return status switch
            {
                AmazonMatchStatus.Pending => GetBrush("SemanticWarningBrush") ?? new SolidColorBrush(Color.Parse("#F59E0B")),
                AmazonMatchStatus.Matched => GetBrush("SemanticInfoBrush") ?? new SolidColorBrush(Color.Parse("#3B82F6")),
                AmazonMatchStatus.SplitCreated => GetBrush("SemanticSuccessBrush") ?? new SolidColorBrush(Color.Parse("#10B981")),
                AmazonMatchStatus.ReviewRequired => GetBrush("SemanticErrorBrush") ?? new SolidColorBrush(Color.Parse("#EF4444")),
                AmazonMatchStatus.Dismissed => GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8")),
                _ => GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"))
            };
        }

        return GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // A resource found under the key that is not an IBrush becomes null through the as cast,
        // so the caller's ?? fallback covers a wrong-typed resource as well as a missing key.
        return Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource)
            ? resource as IBrush
            : null;
    }
}
