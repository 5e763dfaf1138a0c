using System.Globalization;

namespace RenlaRa.Domain.Common;

/// <summary>
/// Display text for money: the currency symbol and the amount to the currency's minor unit, the
/// sign in front (for example "-$1,234.50").
/// </summary>
public static class MoneyFormatExtensions
{
    public static string Format(this Money money)
    {
        var digits = Math.Abs(money.Amount).ToString($"N{money.Currency.DecimalPlaces}", CultureInfo.InvariantCulture);
        return (money.Amount < 0 ? "-" : string.Empty) + money.Currency.Symbol + digits;
    }
}
