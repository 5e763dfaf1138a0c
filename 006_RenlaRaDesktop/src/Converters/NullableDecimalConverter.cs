using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts nullable decimal values to formatted strings and vice versa.
/// Returns empty string for null values in TextBox bindings.
/// </summary>
public class NullableDecimalConverter : IValueConverter
{
    public static readonly NullableDecimalConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return string.Empty;
        }

        if (value is decimal decimalValue)
        {
            // "N0" rounds to whole units and adds culture group separators, e.g. 1234.56 shows as
            // "1,235" in en-US, so cents are lost on display.
            return decimalValue.ToString("N0", culture);
        }

        return value.ToString() ?? string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Blank text maps back to null, which clears the optional amount instead of failing.
        if (value == null || (value is string str && string.IsNullOrWhiteSpace(str)))
        {
            return null;
        }

        if (value is string stringValue)
        {
            // Remove dollar signs and culture group separators for parsing
            var cleaned = stringValue.Replace(culture.NumberFormat.NumberGroupSeparator, "").Replace("$", "").Trim();

            if (string.IsNullOrEmpty(cleaned))
            {
                return null;
            }

            if (decimal.TryParse(cleaned, NumberStyles.Any, culture, out var result))
            {
                return result;
            }
        }

        // Unparseable text yields null, so invalid input clears the value rather than raising a
        // binding error.
        return null;
    }
}
