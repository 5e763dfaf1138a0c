/*
 * Maps a boolean change direction to a semantic brush resource looked up in the current
 * application's active theme variant. By default true yields the negative brush and false the
 * positive one, and a "positive" parameter swaps them so each binding chooses which direction
 * counts as good.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public class BoolToChangeBrushConverter : IValueConverter
{
    public static readonly BoolToChangeBrushConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or non-bool value counts as false.
        bool isPositive = value is bool b && b;
        // Any parameter other than the string "positive" (case-insensitive), including null, keeps
        // the default mapping.
        bool isInverse = parameter is string p && p.Equals("positive", StringComparison.OrdinalIgnoreCase);

        string resourceKey = isPositive
            ? (isInverse ? "SemanticPositiveBrush" : "SemanticNegativeBrush")
            : (isInverse ? "SemanticNegativeBrush" : "SemanticPositiveBrush");

        // Returns null when the key is not found or the resource is not an IBrush.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
            
        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
