using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Converters;

/// <summary>
/// Stores a strongly typed id as its Guid and rebuilds it through the id type's Guid constructor.
/// </summary>
public class GuidIdConverter<TId> : ValueConverter<TId, Guid>
    where TId : GuidStronglyTypedId
{
    private static readonly Expression<Func<Guid, TId>> FromGuid = BuildFromGuid();

    public GuidIdConverter()
        : base(id => id.Value, FromGuid)
    {
    }

    private static Expression<Func<Guid, TId>> BuildFromGuid()
    {
        var ctor = typeof(TId).GetConstructor([typeof(Guid)])
            ?? throw new InvalidOperationException($"{typeof(TId).Name} has no constructor taking a Guid.");
        var value = Expression.Parameter(typeof(Guid), "value");
        return Expression.Lambda<Func<Guid, TId>>(Expression.New(ctor, value), value);
    }
}
