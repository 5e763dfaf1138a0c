/*
 * Chooses a text brush for a due date from two flags: overdue gives the error brush, due soon the
 * warning brush, and otherwise primary text. Brushes come from the current application's resources
 * for its active theme variant.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter that determines text color based on overdue and due-soon status.
/// Inputs: [0] = IsOverdue (bool), [1] = IsDueSoon (bool)
/// </summary>
public class DueDateColorConverter : IMultiValueConverter
{
    public static DueDateColorConverter Instance { get; } = new DueDateColorConverter();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Both inputs must be booleans. If either is missing or not a bool, such as an unset
        // binding value, the primary text brush is used.
        if (values.Count >= 2
            && values[0] is bool isOverdue
            && values[1] is bool isDueSoon)
        {
            // Overdue takes precedence when both flags are true.
            if (isOverdue)
                return GetBrush("SemanticErrorBrush");

            if (isDueSoon)
                return GetBrush("SemanticWarningBrush");
        }

        return GetBrush("TextPrimaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
            return resource as IBrush;
        return null;
    }
}
