using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a boolean IsSelected/IsActive value to a foreground brush
/// for navigation group header text. Returns an accent color when selected,
/// or a muted gray when unselected. Safe fallback matches default-theme values
/// so navigation stays visible even if theme resource resolution fails.
/// </summary>
public class BoolToNavForegroundConverter : IValueConverter
{
    /// <summary>
    /// Hard-coded brushes are used when theme lookup fails, so the text never binds to null.
    /// </summary>
    private static readonly IBrush SelectedFallback = new SolidColorBrush(Color.Parse("#0078D4"));
    private static readonly IBrush UnselectedFallback = new SolidColorBrush(Color.Parse("#808080"));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool isSelected)
        {
            // The key is chosen before lookup; the fallback below must match the same selected or
            // unselected state.
            var resourceKey = isSelected ? "AccentPrimaryBrush" : "TextSecondaryBrush";
            if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
            {
                // A resource that exists but is not a brush is treated like a missing one.
                if (brush is IBrush typedBrush)
                {
                    return typedBrush;
                }
            }

            return isSelected ? SelectedFallback : UnselectedFallback;
        }

        // Non-bool input, such as null during binding setup, shows as unselected.
        return UnselectedFallback;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts a boolean IsSelected value to a foreground brush
/// for child navigation items. Uses a muted orange color for visibility
/// across both light and dark themes.
/// </summary>
public class BoolToNavChildForegroundConverter : IValueConverter
{
    /// <summary>
    /// Same lookup pattern as the header converter, but unselected children use NavChildTextBrush
    /// with an orange fallback.
    /// </summary>
    private static readonly IBrush SelectedFallback = new SolidColorBrush(Color.Parse("#0078D4"));
    private static readonly IBrush UnselectedFallback = new SolidColorBrush(Color.Parse("#E8912D"));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool isSelected)
        {
            var resourceKey = isSelected ? "AccentPrimaryBrush" : "NavChildTextBrush";
            if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
            {
                if (brush is IBrush typedBrush)
                {
                    return typedBrush;
                }
            }

            return isSelected ? SelectedFallback : UnselectedFallback;
        }

        return UnselectedFallback;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts a string resource key to an IBrush lookup result.
/// Safe fallback matches default-theme muted color to prevent invisible buttons.
/// </summary>
public class ResourceKeyToBrushConverter : IValueConverter
{
    private static readonly IBrush Fallback = new SolidColorBrush(Color.Parse("#808080"));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, empty or non-string keys skip the lookup and return the gray fallback.
        if (value is string resourceKey && !string.IsNullOrEmpty(resourceKey))
        {
            if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
            {
                if (brush is IBrush typedBrush)
                {
                    return typedBrush;
                }
            }
        }

        return Fallback;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
