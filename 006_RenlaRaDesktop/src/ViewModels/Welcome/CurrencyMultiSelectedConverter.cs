/*
 * Tells a multi-binding whether one currency option matches the selected one by comparing their
 * codes, so two distinct objects with equal codes count as a match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using RenlaRa.Desktop.ViewModels.Settings;

namespace RenlaRa.Desktop.ViewModels.Welcome
{
    public class CurrencyMultiSelectedConverter : IMultiValueConverter
    {
        public static readonly CurrencyMultiSelectedConverter Instance = new CurrencyMultiSelectedConverter();

        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Fewer than two values, or any value that is not a CurrencyOption (such as a null
            // selection), yields false instead of an error.
            if (values.Count >= 2 &&
                values[0] is CurrencyOption option &&
                values[1] is CurrencyOption selectedCurrency)
            {
                return option.Code == selectedCurrency.Code;
            }
            return false;
        }
    }
}
