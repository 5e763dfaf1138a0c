/*
 * Picks a text brush from an expense flag. True maps to the theme's MoneyNegativeBrush. Every
 * other value, including false, null or a non-bool, maps to TextTertiaryBrush. Each branch has a
 * fixed fallback color for when the lookup under the current theme variant yields nothing usable.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a bool IsExpense flag to a foreground brush. True returns MoneyNegativeBrush (red), false returns TextTertiaryBrush (gray).
/// </summary>
public class BoolToExpenseForegroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The pattern needs an actual true bool, so null or an unset binding gets the tertiary
        // brush.
        if (value is bool isExpense && isExpense)
        {
            return GetBrush("MoneyNegativeBrush") ?? new SolidColorBrush(Color.Parse("#DC2626"));
        }

        return GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Returns null both when the key is absent and when the resource is not a brush, which
        // triggers the caller's fallback.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
