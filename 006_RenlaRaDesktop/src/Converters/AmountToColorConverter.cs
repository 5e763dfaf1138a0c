/*
 * Turns a decimal amount, passed as the first binding value, into a theme brush: positive,
 * negative and zero amounts each get their own resource key, and anything else gets the primary
 * text brush.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter multi-valeurs : AmountToColorConverter.Instance
/// Reçoit le montant en première valeur et retourne la brush appropriée.
/// </summary>
public class AmountToColorConverter : IMultiValueConverter
{
    public static readonly AmountToColorConverter Instance = new();

    public object Convert(
        IList<object?> values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        // Only a boxed decimal counts; an int, a double or a null first value takes the fallback
        // brush.
        if (values.Count >= 1 && values[0] is decimal montant)
        {
            // For example, 12.50 gives MoneyPositiveBrush, -3 gives MoneyNegativeBrush and 0 gives
            // MoneyNeutralBrush.
            string cle = montant > 0 ? "MoneyPositiveBrush"
                       : montant < 0 ? "MoneyNegativeBrush"
                       : "MoneyNeutralBrush";

            return GetBrush(cle);
        }

        // Fallback sur TextPrimaryBrush si pas de montant
        return GetBrush("TextPrimaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Needs a running application; the lookup uses the current theme variant, so each theme
        // can supply its own brush.
        if (Avalonia.Application.Current!.TryGetResource(
                resourceKey,
                Avalonia.Application.Current.ActualThemeVariant,
                out var ressource))
        {
            // A resource under this key that isn't a brush yields null, the same as a missing key.
            return ressource as IBrush;
        }
        return null;
    }
}
