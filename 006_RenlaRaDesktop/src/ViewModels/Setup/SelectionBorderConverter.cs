using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Converter that returns a blue border brush if the value is true (selected), 
/// otherwise a transparent brush.
/// </summary>
public class SelectionBorderConverter : IValueConverter
{
    public static readonly SelectionBorderConverter Instance = new();

    /// <summary>
    /// Anything that is not a true bool, including null, gets the transparent brush, so unselected
    /// cards keep their border space without a visible edge.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A new brush is created on each call rather than shared.
        if (value is bool isSelected && isSelected)
        {
            // Primary blue border for selected state
            return new SolidColorBrush(Color.Parse("#0078D4"), 1.0);
        }

        return Brushes.Transparent;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; a border colour cannot be mapped back to a selection flag.
        throw new NotSupportedException();
    }
}
