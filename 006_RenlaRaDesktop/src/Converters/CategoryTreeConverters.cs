using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Indents a tree row by its depth: 16 pixels of left margin per level.
/// </summary>
public class LevelToMarginConverter : IValueConverter
{
    private const double PixelsPerLevel = 16;

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new Thickness(value is int level && level > 0 ? level * PixelsPerLevel : 0, 0, 0, 0);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// The same left indent as <see cref="LevelToMarginConverter"/>, under the name the category tree
/// markup uses.
/// </summary>
public class LevelToLeftMarginConverter : LevelToMarginConverter
{
}

/// <summary>
/// Parent rows (true) are SemiBold, leaf rows Normal.
/// </summary>
public class HasChildrenToFontWeightConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? FontWeight.SemiBold : FontWeight.Normal;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for a number above zero, e.g. to hide a "0" count.
/// </summary>
public class GreaterThanZeroConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            int i => i > 0,
            long l => l > 0,
            decimal m => m > 0,
            double d => d > 0,
            _ => false
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Expand button icon: chevron down while expanded, chevron right while collapsed.
/// </summary>
public class BoolToExpandIconConverter : IValueConverter
{
    public static readonly BoolToExpandIconConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.ChevronDown : Symbol.ChevronRight;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
