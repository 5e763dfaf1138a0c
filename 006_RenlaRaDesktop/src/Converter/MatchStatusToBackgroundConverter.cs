/*
 * Picks a row background brush from two bound booleans, matched and drag-over, looking each brush
 * up by key in the running application's resources for the current theme variant. Drag-over wins
 * over matched, and fewer than two values or neither flag set gives transparent.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converter;

public class MatchStatusToBackgroundConverter : IMultiValueConverter
{
    public static readonly MatchStatusToBackgroundConverter Instance = new();

    public object Convert(IList<object?> values, Type targetType, object? parameter,
        System.Globalization.CultureInfo culture)
    {
        if (values.Count >= 2)
        {
            var isMatched = values[0] is bool b1 && b1;
            var isDragOver = values[1] is bool b2 && b2;

            if (isDragOver)
                return GetBrush("AccentPrimaryMutedBrush") ?? GetBrush("SurfaceHoverBrush");

            if (isMatched)
                return GetBrush("SemanticSuccessMutedBrush");
        }

        return Brushes.Transparent;
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Comparing with true counts a null Application.Current as a miss, so the method returns
        // null instead of throwing, and a resource that is not an IBrush also ends up null.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
