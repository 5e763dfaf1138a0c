/*
 * Chooses the colors and icon of a bill entry from boolean flags supplied through multi-bindings.
 * The background and foreground converters read three flags in the order overdue, today, soon and
 * test them in that priority. They look up theme brushes with no fixed fallback, so a missing key
 * yields null. The icon converter reads two flags, today then enabled.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using FluentIcons.Common;
using System.Collections.Generic;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

public class BillStatusBackgroundConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Fewer than three values, or any value that is not a bool, skips the checks and gives the
        // neutral background.
        if (values.Count >= 3 &&
            values[0] is bool isOverdue &&
            values[1] is bool isToday &&
            values[2] is bool isSoon)
        {
            // Overdue wins over the other flags; today and soon then share the muted warning
            // brush.
            if (isOverdue) return GetBrush("SemanticErrorMutedBrush");
            if (isToday) return GetBrush("SemanticWarningMutedBrush");
            if (isSoon) return GetBrush("SemanticWarningMutedBrush");
        }
        
        return GetBrush("BackgroundSecondaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        return Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource)
            ? resource as IBrush
            : null;
    }
}

public class BillStatusForegroundConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count >= 3 &&
            values[0] is bool isOverdue &&
            values[1] is bool isToday &&
            values[2] is bool isSoon)
        {
            if (isOverdue) return GetBrush("SemanticErrorBrush");
            if (isToday) return GetBrush("SemanticWarningBrush");
            if (isSoon) return GetBrush("SemanticWarningBrush");
        }

        return GetBrush("AccentPrimaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        return Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource)
            ? resource as IBrush
            : null;
    }
}

public class BillStatusIconConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count >= 2 &&
            values[0] is bool isToday &&
            values[1] is bool isEnabled)
        {
            // Enabled is tested first, so a disabled bill due today shows Pause rather than
            // Warning.
            if (!isEnabled) return Symbol.Pause;
            if (isToday) return Symbol.Warning;
        }
        return Symbol.Flash;
    }
}
