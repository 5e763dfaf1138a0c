using System.Globalization;
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Common;

/// <summary>
/// An amount in one currency. Arithmetic keeps full decimal precision; Round brings an amount
/// to the currency's minor unit with banker's rounding (half to even). Combining two amounts
/// of different currencies throws CurrencyMismatchException.
/// </summary>
public sealed record Money : ValueObject, IComparable<Money>
{
    public Money(decimal amount, Currency currency)
    {
        ArgumentNullException.ThrowIfNull(currency);
        Amount = amount;
        Currency = currency;
    }

    public decimal Amount { get; private init; }

    public Currency Currency { get; private init; }

    public bool IsZero => Amount == 0;
    public bool IsPositive => Amount > 0;
    public bool IsNegative => Amount < 0;
    public bool IsNonNegative => Amount >= 0;

    public static Money Create(decimal amount, Currency currency) => new(amount, currency);

    public static Money USD(decimal amount) => new(amount, Currency.USD);

    /// <summary>Zero in the given currency; US dollars when none is given.</summary>
    public static Money Zero(Currency? currency = null) => new(0m, currency ?? Currency.USD);

    /// <summary>An amount in the currency with the given code; an invalid code throws.</summary>
    public static Money FromCode(decimal amount, string currencyCode) =>
        new(amount, Currency.FromCodeOrThrow(currencyCode));

    public Money Add(Money other)
    {
        EnsureSameCurrency(other);
        return this with { Amount = Amount + other.Amount };
    }

    public Money Subtract(Money other)
    {
        EnsureSameCurrency(other);
        return this with { Amount = Amount - other.Amount };
    }

    public Money Multiply(decimal factor) => this with { Amount = Amount * factor };

    public Money Divide(decimal divisor)
    {
        if (divisor == 0)
            throw new DivideByZeroException("Cannot divide money by zero.");
        return this with { Amount = Amount / divisor };
    }

    /// <summary>The given percentage of this amount: PercentageOf(25) on -200.00 is -50.00.</summary>
    public Money PercentageOf(decimal percent) => this with { Amount = Amount * percent / 100m };

    public Money Negate() => this with { Amount = -Amount };

    public Money Abs() => this with { Amount = Math.Abs(Amount) };

    /// <summary>Rounds to the currency's minor unit, half to even (2.345 → 2.34, 2.355 → 2.36).</summary>
    public Money Round() =>
        this with { Amount = Math.Round(Amount, Currency.DecimalPlaces, MidpointRounding.ToEven) };

    /// <summary>Orders amounts of one currency; comparing two currencies throws.</summary>
    public int CompareTo(Money? other)
    {
        if (other is null)
            return 1;
        EnsureSameCurrency(other);
        return Amount.CompareTo(other.Amount);
    }

    /// <summary>The amount to the currency's minor unit and the code, e.g. "-1,234.50 USD".</summary>
    public override string ToString() =>
        $"{Amount.ToString($"N{Currency.DecimalPlaces}", CultureInfo.InvariantCulture)} {Currency.Code}";

    private void EnsureSameCurrency(Money other)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (other.Currency != Currency)
            throw new CurrencyMismatchException(Currency.Code, other.Currency.Code);
    }

    public static Money operator +(Money left, Money right) => left.Add(right);
    public static Money operator -(Money left, Money right) => left.Subtract(right);
    public static Money operator -(Money money) => money.Negate();
    public static Money operator *(Money money, decimal factor) => money.Multiply(factor);
}
