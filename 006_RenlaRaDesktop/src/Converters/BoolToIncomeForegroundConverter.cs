/*
 * Picks a text brush for income. Only an explicit false IsExpense flag yields MoneyPositiveBrush.
 * True, null or a non-bool yields TextTertiaryBrush. A missing or non-brush theme resource falls
 * back to a fixed color.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a bool IsExpense flag (inverted) to a foreground brush. False (income) returns green, otherwise gray.
/// </summary>
public class BoolToIncomeForegroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null does not count as income here: the pattern requires a real bool, so an unset flag
        // gets the neutral brush.
        if (value is bool isExpense && !isExpense)
        {
            return GetBrush("MoneyPositiveBrush") ?? new SolidColorBrush(Color.Parse("#16A34A"));
        }

        return GetBrush("TextTertiaryBrush") ?? new SolidColorBrush(Color.Parse("#94A3B8"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Resolves the key against the current theme variant and returns null if it is absent or
        // not an IBrush.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
