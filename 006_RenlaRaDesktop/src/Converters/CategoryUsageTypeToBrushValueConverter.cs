/*
 * Maps a usage type string to one of five fixed static brushes by exact, case-sensitive match.
 * "Either" and "Not Set" share NotSetBrush. Any other value, including null, a non-string or
 * different casing such as "personal", gets DefaultBrush.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a UsageType string to its corresponding brush.
/// </summary>
public class CategoryUsageTypeToBrushValueConverter : IValueConverter
{
    private static readonly SolidColorBrush PersonalBrush = new(Color.Parse("#64748B"));
    private static readonly SolidColorBrush BusinessBrush = new(Color.Parse("#3B82F6"));
    private static readonly SolidColorBrush TransferBrush = new(Color.Parse("#8B5CF6"));
    private static readonly SolidColorBrush NotSetBrush = new(Color.Parse("#F59E0B"));
    private static readonly SolidColorBrush DefaultBrush = new(Color.Parse("#94A3B8"));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Constant string patterns on an object match only strings with equal ordinal content, so
        // a boxed non-string never matches an arm.
        return value switch
        {
            "Personal" => PersonalBrush,
            "Business" => BusinessBrush,
            "Transfer" => TransferBrush,
            "Either" or "Not Set" => NotSetBrush,
            _ => DefaultBrush
        };
    }

    /// <summary>
    /// Always throws, so this converter is usable only in one-way bindings.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
