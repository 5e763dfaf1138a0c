/*
 * Covers Money arithmetic and rounding, and the exception raised when two currencies are combined.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Exceptions;
using Xunit;

namespace RenlaRa.Tests.Domain;

public class MoneyTests
{
    [Fact]
    public void Arithmetic_keeps_precision_and_Round_goes_half_to_even()
    {
        // 10.10 + 0.015 - 0.10 = 10.015, kept unrounded; Round takes 10.015 to 10.02 and 2.345 to
        // 2.34, the even neighbour each time, and JPY to whole units, 4.5 to 4.
        var total = Money.USD(10.10m) + Money.USD(0.015m) - Money.USD(0.10m);

        Assert.Equal(Money.USD(10.015m), total);
        Assert.Equal(Money.USD(10.02m), total.Round());
        Assert.Equal(Money.USD(2.34m), Money.USD(2.345m).Round());
        Assert.Equal(Money.FromCode(4m, "JPY"), Money.FromCode(4.5m, "JPY").Round());
    }

    [Fact]
    public void Adding_two_currencies_is_refused()
    {
        var ex = Assert.Throws<CurrencyMismatchException>(() => Money.USD(5m) + Money.FromCode(5m, "EUR"));

        Assert.Equal("USD", ex.Currency1);
        Assert.Equal("EUR", ex.Currency2);
    }
}
