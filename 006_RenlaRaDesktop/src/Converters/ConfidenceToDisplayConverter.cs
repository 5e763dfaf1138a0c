using System.Globalization;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Names the confidence band of an AI suggestion (0 to 1), using the same bands as
/// <see cref="ConfidenceToBrushConverter"/>: High from 0.9, Good from 0.7, Moderate from 0.5, Low below.
/// </summary>
public class ConfidenceToDisplayConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double confidence
            ? confidence switch
            {
                >= 0.9 => "High",
                >= 0.7 => "Good",
                >= 0.5 => "Moderate",
                _ => "Low"
            }
            : string.Empty;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
