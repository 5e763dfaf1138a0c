using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts an enum value to bool for RadioButton binding.
/// </summary>
public class EnumToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // An unset binding or a missing ConverterParameter leaves every radio button unchecked
        // instead of throwing.
        if (value == null || parameter == null)
            return false;

        string? enumString = value.ToString();
        string? parameterString = parameter.ToString();

        // Compares by name, ignoring case, so parameter "monthly" matches the enum member Monthly.
        return enumString?.Equals(parameterString, StringComparison.OrdinalIgnoreCase) == true;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // An unchecked button returns DoNothing, so only the button being checked writes to the
        // source. Enum.Parse here ignores case, matching Convert, and throws on a name that is
        // not in targetType.
        if (value is bool isChecked && isChecked && parameter != null)
        {
            return Enum.Parse(targetType, parameter.ToString()!, true);
        }

        return Avalonia.Data.BindingOperations.DoNothing;
    }
}
