using System;
using System.Globalization;
using Avalonia.Data.Converters;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Validation icon of the Amazon import dialog's file checks: a checked circle when true, an
/// error circle otherwise.
/// </summary>
public class BoolToIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.CheckmarkCircle : Symbol.ErrorCircle;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
