/*
 * Makes a two-way binding for radio-style selection. The result is true when the bound string
 * equals the parameter, ignoring case, and checking the control writes the parameter back to the
 * source.
 */
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a string value to a boolean based on comparison with a parameter.
/// </summary>
public class StringEqualityConverter : IValueConverter
{
    public static readonly StringEqualityConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string currentValue && parameter is string expectedValue)
        {
            return string.Equals(currentValue, expectedValue, StringComparison.OrdinalIgnoreCase);
        }
        // A null value or a non-string parameter yields false.
        return false;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool isSelected && isSelected && parameter is string expectedValue)
        {
            return expectedValue;
        }
        // Unchecking returns DoNothing, so the source keeps whatever value the newly checked
        // option wrote.
        return BindingOperations.DoNothing;
    }
}
