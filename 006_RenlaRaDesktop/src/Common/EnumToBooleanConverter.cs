using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using RenlaRa.Application.Invoices.Commands.ReceivePayment;

namespace RenlaRa.Desktop.Common;

/// <summary>
/// Binds a radio button to one value of an enum property: checked while the property holds that
/// value, and checking it sets the value (unchecking changes nothing).
/// </summary>
public sealed class EnumToBooleanConverter : IValueConverter
{
    /// <summary>The receive-payment dialog's "Create New Transaction" option.</summary>
    public static readonly EnumToBooleanConverter CreateNewInstance = new(ReceivePaymentTransactionOption.CreateNew);

    /// <summary>The receive-payment dialog's "Link to Existing Transaction" option.</summary>
    public static readonly EnumToBooleanConverter LinkToExistingInstance = new(ReceivePaymentTransactionOption.LinkExisting);

    private readonly Enum _value;

    public EnumToBooleanConverter(Enum value)
    {
        _value = value;
    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Equals(value, _value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? _value : BindingOperations.DoNothing;
}
