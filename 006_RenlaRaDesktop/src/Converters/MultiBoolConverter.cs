using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter that maps two boolean flags to a background brush.
/// </summary>
public class BoolToBackgroundConverter : IMultiValueConverter
{
    public static readonly BoolToBackgroundConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // With fewer than two values the result is the success brush, the same as both flags
        // false.
        if (values.Count < 2)
            return GetBrush("SemanticSuccessMutedBrush");

        // Null and non-bool values count as false.
        var isSingleList = values[0] is bool b1 && b1;
        var isDualList = values[1] is bool b2 && b2;

        // This check must come before the first-flag-only branch; otherwise the amber case would
        // never be reached and "both set" would show as red.
        if (isSingleList && isDualList)
        {
            // Both set: Warning Muted (light amber)
            return GetBrush("SemanticWarningMutedBrush");
        }
        // If only the second flag is set, it falls through to success, so its effect shows only
        // together with the first flag.
        if (isSingleList)
        {
            // Only first set: Error Muted (light red)
            return GetBrush("SemanticErrorMutedBrush");
        }
        
        // Otherwise: Success Muted (light green)
        return GetBrush("SemanticSuccessMutedBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // The null-conditional call makes this return null when no Application exists, instead of
        // throwing.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}

/// <summary>
/// Multi-value converter that maps two boolean flags to a foreground brush.
/// </summary>
public class BoolToForegroundConverter : IMultiValueConverter
{
    public static readonly BoolToForegroundConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Same fallback as the background converter, so the text and fill stay the same success
        // pair.
        if (values.Count < 2)
            return GetBrush("SemanticSuccessBrush");

        var isSingleList = values[0] is bool b1 && b1;
        var isDualList = values[1] is bool b2 && b2;

        // Checked before the first-flag-only branch for the same ordering reason as the background
        // converter, so the text color matches the fill.
        if (isSingleList && isDualList)
        {
            // Both set: Warning text
            return GetBrush("SemanticWarningBrush");
        }
        if (isSingleList)
        {
            // Only first set: Error text
            return GetBrush("SemanticErrorBrush");
        }
        
        // Otherwise: Success text
        return GetBrush("SemanticSuccessBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Returns null when Application.Current is null or the key is missing; there is no hex
        // fallback.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
