using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter for transaction source icon foreground color.
/// Returns appropriate color based on IsBankLinked flag and SourceType.
/// </summary>
public class SourceIconForegroundMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Fewer than two values, or a non-bool first value, are treated as unlinked and get gray.
        if (values.Count >= 2 && 
            values[0] is bool isBankLinked)
        {
            // A non-string second value becomes null and counts as a non-Plaid bank link.
            var sourceType = values[1] as string;
            if (isBankLinked)
            {
                // Bank linked transactions
                if (sourceType?.Equals("Plaid", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Plaid - accent color
                    return GetBrush("AccentPrimaryBrush");
                }
                // Other bank links - info color
                return GetBrush("SemanticInfoBrush");
            }
        }

        // Unlinked transaction - Gray
        return GetBrush("TextTertiaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
