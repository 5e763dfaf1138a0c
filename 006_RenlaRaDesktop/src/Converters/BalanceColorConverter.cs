using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter that returns the appropriate foreground brush
/// based on a balance amount. Positive balances return
/// "MoneyPositiveBrush", negative balances return "MoneyNegativeBrush".
/// </summary>
public class BalanceColorConverter : IMultiValueConverter
{
    public static readonly BalanceColorConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only the first value is read, and it must be a boxed decimal. Zero counts as positive.
        if (values.Count >= 1 && values[0] is decimal amount)
        {
            return GetBrush(amount >= 0 ? "MoneyPositiveBrush" : "MoneyNegativeBrush");
        }

        // If there are no values or the first is not a decimal, this falls back to the primary
        // text brush.
        return GetBrush("TextPrimaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
        {
            return resource as IBrush;
        }
        return null;
    }
}
