namespace RenlaRa.Application.Common.Services;

/// <summary>
/// Information about a currency including symbol and display name.
/// </summary>
/// <param name="Code">ISO 4217 currency code (e.g., "USD").</param>
/// <param name="Symbol">Currency symbol (e.g., "$").</param>
/// <param name="Name">Display name (e.g., "US Dollar").</param>
/// <param name="CultureName">Culture name for formatting (e.g., "en-US").</param>
public record CurrencyInfo(string Code, string Symbol, string Name, string CultureName);

/// <summary>
/// Static definitions of common currencies with their formatting information.
/// </summary>
public static class CurrencyOptions
{
    /// <summary>
    /// Dictionary of currency codes to their information.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, CurrencyInfo> Currencies = new Dictionary<string, CurrencyInfo>
    {
        ["USD"] = new("USD", "$", "US Dollar", "en-US"),
        ["EUR"] = new("EUR", "€", "Euro", "de-DE"),
        ["GBP"] = new("GBP", "£", "British Pound", "en-GB"),
        ["CAD"] = new("CAD", "C$", "Canadian Dollar", "en-CA"),
        ["AUD"] = new("AUD", "A$", "Australian Dollar", "en-AU"),
        ["JPY"] = new("JPY", "¥", "Japanese Yen", "ja-JP"),
        ["CHF"] = new("CHF", "CHF", "Swiss Franc", "de-CH"),
        ["CNY"] = new("CNY", "¥", "Chinese Yuan", "zh-CN"),
        ["INR"] = new("INR", "₹", "Indian Rupee", "hi-IN"),
        ["MXN"] = new("MXN", "$", "Mexican Peso", "es-MX"),
        ["BRL"] = new("BRL", "R$", "Brazilian Real", "pt-BR"),
        ["KRW"] = new("KRW", "₩", "South Korean Won", "ko-KR"),
        ["SGD"] = new("SGD", "S$", "Singapore Dollar", "en-SG"),
        ["HKD"] = new("HKD", "HK$", "Hong Kong Dollar", "zh-HK"),
        ["NZD"] = new("NZD", "NZ$", "New Zealand Dollar", "en-NZ"),
        ["SEK"] = new("SEK", "kr", "Swedish Krona", "sv-SE"),
        ["NOK"] = new("NOK", "kr", "Norwegian Krone", "nb-NO"),
        ["DKK"] = new("DKK", "kr", "Danish Krone", "da-DK"),
        ["ZAR"] = new("ZAR", "R", "South African Rand", "en-ZA"),
        ["RUB"] = new("RUB", "₽", "Russian Ruble", "ru-RU"),
    };

    /// <summary>
    /// Gets currency information for a currency code.
    /// </summary>
    /// <param name="code">ISO 4217 currency code.</param>
    /// <returns>Currency information, or USD if code not found.</returns>
    public static CurrencyInfo GetCurrency(string code)
    {
        return Currencies.TryGetValue(code, out var info) ? info : Currencies["USD"];
    }
}
