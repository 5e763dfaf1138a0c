using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// True when the bound value equals the converter parameter.
/// </summary>
public class EqualityToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Equals(value, parameter);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Enables an import row's check box unless the row is a duplicate.
/// </summary>
public class DuplicateToEnabledConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not true;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for a string with at least one character.
/// </summary>
public class NotEmptyStringConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text && text.Length > 0;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// The enum-to-radio-button converter under the name the code-built views use, with a shared instance.
/// </summary>
public class EnumBooleanConverter : EnumToBoolConverter
{
    public static readonly EnumBooleanConverter Instance = new();
}

/// <summary>
/// Shows an element while the bound flag is true.
/// </summary>
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true;
}

/// <summary>
/// Border thickness of a selectable card: SelectedThickness while selected, DefaultThickness otherwise.
/// </summary>
public class BoolToThicknessConverter : IValueConverter
{
    public double SelectedThickness { get; set; } = 2;
    public double DefaultThickness { get; set; } = 1;

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new Thickness(value is true ? SelectedThickness : DefaultThickness);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Loads the image file at the bound path for an Image's Source; null when there is no path or the
/// file cannot be read as an image.
/// </summary>
public class PathToBitmapConverter : IValueConverter
{
    public static readonly PathToBitmapConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string path || !File.Exists(path))
            return null;

        try
        {
            return new Avalonia.Media.Imaging.Bitmap(path);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
