/*
 * Converts timestamps both ways for bindings: local time for display, universal time when the
 * edited value goes back.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shows a stored UTC timestamp in local time; other values pass through unchanged.
/// </summary>
public sealed class UtcToLocalDateTimeConverter : IValueConverter
{
    public static readonly UtcToLocalDateTimeConverter Instance = new();

    /// <summary>
    /// An Unspecified DateTime is taken as UTC, so a value read back without its Kind still shifts
    /// to local time.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DateTime dt => (dt.Kind == DateTimeKind.Local ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Utc)).ToLocalTime(),
        DateTimeOffset dto => dto.ToLocalTime(),
        _ => value
    };

    /// <summary>
    /// ToUniversalTime reads an Unspecified DateTime as local time.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DateTime dt => dt.ToUniversalTime(),
        DateTimeOffset dto => dto.ToUniversalTime(),
        _ => value
    };
}
