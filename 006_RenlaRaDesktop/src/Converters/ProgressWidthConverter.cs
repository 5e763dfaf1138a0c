using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters
{
    /// <summary>
    /// Converts a percentage (first value) and a total width (second value)
    /// into the proportional width of a progress bar.
    /// </summary>
    public class ProgressWidthConverter : IMultiValueConverter
    {
        public static readonly ProgressWidthConverter Instance = new ProgressWidthConverter();

        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Bindings with fewer than two values give zero width instead of throwing.
            if (values.Count < 2) return 0d;

            // Parse numeric types safely
            double arrangement = values[0] switch
            {
                double d => d,
                int i => i,
                float f => f,
                _ => 0d
            };

            // A string width is parsed with the current culture. Any other type, or an unparsable
            // string, falls back to 100.
            double zeroPoint = values[1] switch
            {
                double d => d,
                int i => i,
                string s when double.TryParse(s, out var val) => val,
                _ => 100d
            };

            // Clamp the percentage to the 0-100 range
            arrangement = Math.Max(0, Math.Min(100, arrangement));

            // Scale the total width by the percentage
            return (arrangement / 100.0) * zeroPoint;
        }
    }
}
