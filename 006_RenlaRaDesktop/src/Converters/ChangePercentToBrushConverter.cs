using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter that maps a decimal percentage change to an appropriate semantic color brush.
/// Positive changes (increases) map to SemanticPositiveBrush.
/// Negative changes (decreases) map to SemanticNegativeBrush.
/// Zero or unknown changes map to TextSecondaryBrush.
/// </summary>
public class ChangePercentToBrushConverter : IValueConverter
{
    public static readonly ChangePercentToBrushConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var resourceKey = "TextSecondaryBrush";

        // Only decimal is recognised. A double or int change keeps the secondary brush.
        if (value is decimal change)
        {
            if (change > 0)
                resourceKey = "SemanticPositiveBrush";
            else if (change < 0)
                resourceKey = "SemanticNegativeBrush";
            else
                resourceKey = "TextSecondaryBrush";
        }

        // The bang assumes Application.Current is set. A missing resource yields null.
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var brush))
        {
            return brush as IBrush;
        }

        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
