/*
 * Turns an expense flag into a row background. A true bool gets the theme's
 * MoneyNegativeBackgroundBrush, or a fixed fallback color if that lookup fails. Anything else,
 * including false, null or a non-bool, gets a transparent brush.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a bool IsExpense flag to an expense-only tint background brush.
/// True returns MoneyNegativeBackgroundBrush, false returns Transparent.
/// </summary>
public class BoolToExpenseBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The pattern rejects null and non-bool values, so they fall through to transparent.
        if (value is bool isExpense && isExpense)
        {
            // The ?? fallback covers both a missing key and a resource that is not an IBrush,
            // because GetBrush returns null for either.
            return GetBrush("MoneyNegativeBackgroundBrush") ?? new SolidColorBrush(Color.Parse("#FEE2E2"));
        }

        return Brushes.Transparent;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // The lookup uses the active theme variant, so after a theme switch the next conversion
        // returns that variant's brush.
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
