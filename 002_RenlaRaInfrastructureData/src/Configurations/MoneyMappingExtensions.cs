using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps a Money property onto two columns of the owner's row: the amount under the given name
/// and its currency code under the same name with a "Currency" suffix.
/// </summary>
internal static class MoneyMappingExtensions
{
    public static EntityTypeBuilder<T> HasMoney<T>(
        this EntityTypeBuilder<T> builder,
        Expression<Func<T, Money>> property,
        string column,
        int scale = 2)
        where T : class
    {
        builder.ComplexProperty(property, m =>
        {
            m.Property(x => x.Amount).HasColumnName(column).HasPrecision(18, scale).IsRequired();
            m.Property(x => x.Currency).HasColumnName(column + "Currency").HasMaxLength(3).IsRequired();
        });
        return builder;
    }

    /// <summary>
    /// As HasMoney for a Money that may be absent; both columns are nullable and a null pair loads
    /// as no value.
    /// </summary>
    public static EntityTypeBuilder<T> HasOptionalMoney<T>(
        this EntityTypeBuilder<T> builder,
        Expression<Func<T, Money?>> property,
        string column,
        int scale = 2)
        where T : class
    {
        builder.OwnsOne(property, m =>
        {
            m.Property(x => x.Amount).HasColumnName(column).HasPrecision(18, scale);
            m.Property(x => x.Currency).HasColumnName(column + "Currency").HasMaxLength(3);
        });
        return builder;
    }
}
