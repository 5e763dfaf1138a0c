using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converter for the payments list's "Check #" column: values are the payment's
/// method and its reference number; the reference is shown only for check payments.
/// </summary>
public class PaymentMethodToCheckNumberConverter : IMultiValueConverter
{
    public static readonly PaymentMethodToCheckNumberConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count >= 2 && values[0] is PaymentMethod method && method == PaymentMethod.Check)
            return values[1] as string ?? string.Empty;

        return string.Empty;
    }
}
