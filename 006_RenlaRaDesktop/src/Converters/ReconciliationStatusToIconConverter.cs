/*
 * Turns a reconciliation status into a FluentIcons symbol. Matched shows a checkmark, Missing and
 * Duplicate share the question mark, and any other value or non-status input shows the eye symbol.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a ReconciliationStatus to the corresponding FluentIcon symbol.
/// </summary>
public class ReconciliationStatusToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus status)
        {
            // The Symbol enum value itself is returned, boxed, so the bound target property must
            // accept a Symbol.
            return status switch
            {
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Matched => Symbol.Checkmark,
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Check => Symbol.Warning,
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Missing => Symbol.Question,
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Duplicate => Symbol.Question,
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Error => Symbol.ErrorCircle,
                _ => Symbol.Eye
            };
        }

        return Symbol.Eye;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; writing back through this converter throws.
        throw new NotImplementedException();
    }
}
