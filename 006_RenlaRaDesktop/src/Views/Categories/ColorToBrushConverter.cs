/*
 * Avalonia binding converters that turn values into brushes. A hex color string becomes a solid
 * brush, with a fixed blue when it is missing or unparsable. A boolean flag becomes a pill's
 * background or text brush, taken from the application's theme resources with hard-coded colors as
 * a backup. Conversion runs one way only.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Categories;

public class ColorToBrushConverter : IValueConverter
{
    /// <summary>
    /// Shared instance, so bindings can point at one converter instead of creating one per use.
    /// </summary>
    public static readonly ColorToBrushConverter Instance = new();
    
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-string or empty values go straight to the default color. A string that fails to
        // parse is caught and falls through to it as well.
        if (value is string hex && !string.IsNullOrEmpty(hex))
        {
            try
            {
                return new SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);
            }
            catch
            {
                // ignore
            }
        }
        return new SolidColorBrush(Avalonia.Media.Color.Parse("#3B82F6"), 1);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class PillBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool isActive = value is true;
        bool isTrueParam = string.Equals(parameter?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        // Highlights when the flag matches the parameter. A true value with parameter "true"
        // highlights, and so does false with "false" or no parameter. A true value with no
        // parameter does not.
        bool shouldHighlight = isActive == isTrueParam;

        string resourceKey = shouldHighlight ? "AccentPrimaryBrush" : "BackgroundTertiaryBrush";
        // Looks the key up for the current theme variant, which assumes an application is running.
        // The hard-coded colors below are used only when the key is missing or is not a brush.
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var res) 
            && res is IBrush brush)
        {
            return brush;
        }

        return shouldHighlight ? SolidColorBrush.Parse("#2563EB") : SolidColorBrush.Parse("#2A2D35");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class PillForegroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool isActive = value is true;
        bool isTrueParam = string.Equals(parameter?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        // Uses the same matching rule as the background converter, so a pill's text and fill
        // switch together.
        bool shouldHighlight = isActive == isTrueParam;

        string resourceKey = shouldHighlight ? "TextPrimaryBrush" : "TextSecondaryBrush";
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var res) 
            && res is IBrush brush)
        {
            return brush;
        }

        return shouldHighlight ? SolidColorBrush.Parse("#FFFFFF") : SolidColorBrush.Parse("#8B8FA3");
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
