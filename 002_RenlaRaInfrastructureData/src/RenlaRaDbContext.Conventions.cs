using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data;

public partial class RenlaRaDbContext
{
    /// <summary>
    /// Model-wide mappings shared by every configuration: each strongly typed id (record or Guid-wrapping
    /// struct) is stored as its Guid, a currency as its code, and raised domain events are never mapped.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);

        var idTypes = typeof(GuidStronglyTypedId).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(GuidStronglyTypedId).IsAssignableFrom(t));
        foreach (var idType in idTypes)
        {
            configurationBuilder.Properties(idType)
                .HaveConversion(typeof(GuidIdConverter<>).MakeGenericType(idType));
        }

        var idStructs = typeof(GuidStronglyTypedId).Assembly.GetTypes()
            .Where(t => t.IsValueType && !t.IsEnum && t.Name.EndsWith("Id", StringComparison.Ordinal)
                && t.GetConstructor([typeof(Guid)]) is not null
                && t.GetProperty("Value")?.PropertyType == typeof(Guid));
        foreach (var idType in idStructs)
        {
            configurationBuilder.Properties(idType)
                .HaveConversion(typeof(GuidValueIdConverter<>).MakeGenericType(idType));
        }

        configurationBuilder.Properties<Currency>()
            .HaveConversion<CurrencyConverter>()
            .HaveMaxLength(3);

        configurationBuilder.IgnoreAny<IDomainEvent>();
    }
}
