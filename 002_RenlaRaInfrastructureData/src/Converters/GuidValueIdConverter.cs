using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace RenlaRa.Infrastructure.Data.Converters;

/// <summary>
/// Stores an id struct that wraps a Guid (a record struct with a Guid Value) as that Guid.
/// </summary>
public class GuidValueIdConverter<TId> : ValueConverter<TId, Guid>
    where TId : struct
{
    public GuidValueIdConverter()
        : base(ToGuid(), FromGuid())
    {
    }

    private static Expression<Func<TId, Guid>> ToGuid()
    {
        var id = Expression.Parameter(typeof(TId), "id");
        return Expression.Lambda<Func<TId, Guid>>(Expression.Property(id, "Value"), id);
    }

    private static Expression<Func<Guid, TId>> FromGuid()
    {
        var ctor = typeof(TId).GetConstructor([typeof(Guid)])
            ?? throw new InvalidOperationException($"{typeof(TId).Name} has no constructor taking a Guid.");
        var value = Expression.Parameter(typeof(Guid), "value");
        return Expression.Lambda<Func<Guid, TId>>(Expression.New(ctor, value), value);
    }
}
