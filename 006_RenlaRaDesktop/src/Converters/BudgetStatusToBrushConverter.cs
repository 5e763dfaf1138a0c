/*
 * Picks brushes for budget displays. One multi-value converter works from over-budget and warning
 * flags, and two single-value converters work from a spent percentage, one returning full semantic
 * brushes and one their muted variants. Each resolves its key in the current application's active
 * theme variant and returns null when the resource is missing or not a brush.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public class BudgetStatusToBrushConverter : IMultiValueConverter
{
    public static readonly BudgetStatusToBrushConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // The accent brush stays when fewer than two values arrive or neither flag is true.
        string key = "AccentPrimaryBrush";
        if (values.Count >= 2)
        {
            bool isOver = values[0] is bool b && b;
            bool isWarning = values[1] is bool w && w;

            // Over-budget outranks warning, so both flags true gives the error brush.
            if (isOver) key = "SemanticErrorBrush";
            else if (isWarning) key = "SemanticWarningBrush";
        }

        if (Avalonia.Application.Current.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
            
        return null;
    }
}


public class BudgetPercentToBrushConverter : IValueConverter
{
    public static readonly BudgetPercentToBrushConverter Instance = new();
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-numeric values, including null, count as 0 and get the positive brush. Decimal and
        // double are truncated toward zero, so 99.9 becomes 99 and stays in the warning band.
        int percentage = 0;
        if (value is int i) percentage = i;
        else if (value is decimal d) percentage = (int)d;
        else if (value is double db) percentage = (int)db;

        // Bands are 100 and above for error, 80 to 99 for warning and below 80 for positive, so 85
        // gives the warning brush.
        string resourceKey = percentage >= 100 ? "SemanticErrorBrush" :
                             percentage >= 80 ? "SemanticWarningBrush" : "SemanticPositiveBrush";
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
        return null;
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotImplementedException();
}

public class BudgetPercentToMutedBrushConverter : IValueConverter
{
    public static readonly BudgetPercentToMutedBrushConverter Instance = new();
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Uses the same parsing and thresholds as BudgetPercentToBrushConverter.
        int percentage = 0;
        if (value is int i) percentage = i;
        else if (value is decimal d) percentage = (int)d;
        else if (value is double db) percentage = (int)db;

        string resourceKey = percentage >= 100 ? "SemanticErrorMutedBrush" :
                             percentage >= 80 ? "SemanticWarningMutedBrush" : "SemanticPositiveMutedBrush";
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;
        // When the muted key is missing or not found, the secondary background brush is tried
        // before returning null.
        if (Avalonia.Application.Current.TryGetResource("BackgroundSecondaryBrush", Avalonia.Application.Current.ActualThemeVariant, out var fallback))
            return fallback as IBrush;
        return null;
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotImplementedException();
}
