using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Converters;

/// <summary>
/// Stores a currency as its three-letter ISO code.
/// </summary>
public class CurrencyConverter : ValueConverter<Currency, string>
{
    public CurrencyConverter()
        : base(c => c.Code, code => Currency.FromCodeOrThrow(code))
    {
    }
}
