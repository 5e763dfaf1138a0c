using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Desktop.Converters;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Dot colour of a category's usage type, in the colours of
/// <see cref="CategoryUsageTypeToBrushValueConverter"/>: slate for personal, blue for business,
/// amber for either; nothing when the type is not set.
/// </summary>
public class UsageTypeToBrushConverter : IValueConverter
{
    private static readonly IBrush PersonalBrush = new ImmutableSolidColorBrush(Color.Parse("#64748B"));
    private static readonly IBrush BusinessBrush = new ImmutableSolidColorBrush(Color.Parse("#3B82F6"));
    private static readonly IBrush EitherBrush = new ImmutableSolidColorBrush(Color.Parse("#F59E0B"));

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            CategoryUsageType.Personal => PersonalBrush,
            CategoryUsageType.Business => BusinessBrush,
            CategoryUsageType.Either => EitherBrush,
            _ => Brushes.Transparent
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Text colour of a picker row: transfer accounts in the info colour, categories in primary text.
/// </summary>
public class AccountToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticInfoBrush", "#3B82F6")
            : ThemeResources.Brush("TextPrimaryBrush", "#111827");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Text colour of the picker button: the placeholder colour while nothing is selected, primary text
/// once a category is.
/// </summary>
public class NullToForegroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is null || value is string { Length: 0 }
            ? ThemeResources.Brush("TextTertiaryBrush", "#6B7280")
            : ThemeResources.Brush("TextPrimaryBrush", "#111827");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
