/*
 * Maps a 1099 readiness flag to a FluentIcons symbol for binding. A boxed true shows the checkmark
 * circle, and false, null or anything else shows the warning symbol.
 */
using Avalonia.Data.Converters;
using FluentIcons.Common;
using System.Globalization;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class Report1099StatusIconConverter : IValueConverter
{
    public static readonly Report1099StatusIconConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? Symbol.CheckmarkCircle : Symbol.Warning;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
