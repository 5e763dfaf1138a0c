/*
 * Colors a variance by its sign, the same as MoneyToColorConverter except that zero gets the
 * secondary text brush. Resources resolve in the active theme variant, and a missing resource
 * yields null.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public class VarianceToColorConverter : IValueConverter
{
    public static readonly VarianceToColorConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        decimal variance = 0m;
        // Values that are not decimal, including null, count as zero and so get the secondary text
        // brush.
        if (value is decimal m) variance = m;

        var resourceKey = variance > 0 ? "SemanticPositiveBrush" : (variance < 0 ? "SemanticNegativeBrush" : "TextSecondaryBrush");

        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
            
        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
