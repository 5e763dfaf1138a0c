using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Binds an enum value to a selector's SelectedIndex: the value's position among the enum's
/// declared values, and back. The selector must list its options in the enum's order.
/// </summary>
public sealed class EnumIndexConverter : IValueConverter
{
    public static readonly EnumIndexConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Enum e ? Array.IndexOf(Enum.GetValues(e.GetType()), e) : -1;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (value is int index && enumType.IsEnum)
        {
            var values = Enum.GetValues(enumType);
            if (index >= 0 && index < values.Length)
            {
                return values.GetValue(index);
            }
        }
        return BindingOperations.DoNothing;
    }
}
