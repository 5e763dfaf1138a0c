using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Two-way converter between a view model's DateOnly and a date picker's DateTime? (midnight);
/// clearing the picker leaves the view model's date unchanged.
/// </summary>
public class DateOnlyToDateTimeConverter : IValueConverter
{
    public static readonly DateOnlyToDateTimeConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime dateTime ? DateOnly.FromDateTime(dateTime) : BindingOperations.DoNothing;
}
