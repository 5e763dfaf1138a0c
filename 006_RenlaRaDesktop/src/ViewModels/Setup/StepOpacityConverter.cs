using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Converter that converts the current step number to an opacity value for visual fade effects.
/// </summary>
public class StepOpacityConverter : IValueConverter
{
    /// <summary>
    /// Gets the singleton instance of the converter.
    /// </summary>
    public static readonly StepOpacityConverter Instance = new();

    /// <summary>
    /// Converts the current step number and parameter step number to an opacity value.
    /// </summary>
    /// <param name="value">The current step number (int).</param>
    /// <param name="targetType">The target type (double for opacity).</param>
    /// <param name="parameter">The step number this instance represents (int).</param>
    /// <param name="culture">The culture info.</param>
    /// <returns>Opacity value: 1.0 if current step >= instance step, 0.3 otherwise.</returns>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The step parameter is expected as a string, as XAML passes ConverterParameter, and is
        // parsed; an int parameter, a non-int value or unparsable text all give the dimmed 0.3.
        if (value is int currentStep && parameter is string paramString && int.TryParse(paramString, out int instanceStep))
        {
            // Steps up to and including the current one are fully opaque; for example, with
            // current step 3, steps 1 to 3 give 1.0 and step 4 gives 0.3.
            return currentStep >= instanceStep ? 1.0 : 0.3;
        }
        return 0.3;
    }

    /// <summary>
    /// Convert back is not supported.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
