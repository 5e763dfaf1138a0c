namespace RenlaRa.Domain.Common;

/// <summary>
/// An ISO 4217 currency. Two currencies are equal when their codes are equal. DecimalPlaces is
/// the currency's minor unit, which Money.Round rounds to.
/// </summary>
public sealed record Currency : ValueObject
{
    public static readonly Currency USD = new("USD", "$", 2);
    public static readonly Currency EUR = new("EUR", "€", 2);
    public static readonly Currency GBP = new("GBP", "£", 2);
    public static readonly Currency CAD = new("CAD", "C$", 2);
    public static readonly Currency AUD = new("AUD", "A$", 2);
    public static readonly Currency JPY = new("JPY", "¥", 0);
    public static readonly Currency CHF = new("CHF", "CHF", 2);
    public static readonly Currency CNY = new("CNY", "¥", 2);
    public static readonly Currency INR = new("INR", "₹", 2);
    public static readonly Currency MXN = new("MXN", "MX$", 2);

    private static readonly Currency[] Known = [USD, EUR, GBP, CAD, AUD, JPY, CHF, CNY, INR, MXN];

    private Currency(string code, string symbol, int decimalPlaces)
    {
        Code = code;
        Symbol = symbol;
        DecimalPlaces = decimalPlaces;
    }

    public string Code { get; }

    public string Symbol { get; }

    public int DecimalPlaces { get; }

    /// <summary>
    /// The currency for a three-letter code (any case, surrounding blanks ignored), or null when
    /// the code is missing or not three letters. A code outside the common list gets its code as
    /// symbol and two decimal places.
    /// </summary>
    public static Currency? FromCode(string? code)
    {
        var normalized = code?.Trim().ToUpperInvariant();
        if (normalized is null || normalized.Length != 3 || !normalized.All(char.IsAsciiLetterUpper))
            return null;

        return Known.FirstOrDefault(c => c.Code == normalized) ?? new Currency(normalized, normalized, 2);
    }

    /// <summary>
    /// As FromCode, but a missing or malformed code throws.
    /// </summary>
    public static Currency FromCodeOrThrow(string? code) =>
        FromCode(code) ?? throw new ArgumentException($"'{code}' is not a valid currency code.", nameof(code));

    public bool Equals(Currency? other) => other is not null && Code == other.Code;

    public override int GetHashCode() => Code.GetHashCode();

    public override string ToString() => Code;
}
