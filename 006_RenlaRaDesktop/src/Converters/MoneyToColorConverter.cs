/*
 * Colors an amount by its sign: a positive amount gets the positive brush, a negative one the
 * negative brush, and zero the primary text brush. All resolve in the active theme variant.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public class MoneyToColorConverter : IValueConverter
{
    public static readonly MoneyToColorConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Values that are not decimal, including null or a double, count as zero and get the
        // primary text brush.
        decimal amount = 0m;
        if (value is decimal m) amount = m;

        var resourceKey = amount > 0 ? "SemanticPositiveBrush" : (amount < 0 ? "SemanticNegativeBrush" : "TextPrimaryBrush");

        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
            
        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
