using Avalonia.Data.Converters;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter that returns true when all input values are true.
/// Used for DataTrigger conditions checking multiple boolean properties.
/// </summary>
public class BoolAllTrueMultiConverter : IMultiValueConverter
{
    /// <summary>
    /// Shared instance, usable from XAML through x:Static.
    /// </summary>
    public static readonly BoolAllTrueMultiConverter Instance = new();

    /// <summary>
    /// An empty list returns true, and a null or non-bool entry counts as false.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Return true only if all values are true
        foreach (var value in values)
        {
            if (value is not bool b || !b)
            {
                return false;
            }
        }
        return true;
    }
}
