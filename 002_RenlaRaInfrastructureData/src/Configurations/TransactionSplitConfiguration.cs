/*
 * Maps transaction splits to the TransactionSplits table. Each row holds a required category and
 * amount, an optional memo and business portion, and a display order. The parent link appears here
 * only as the required TransactionId column. The relationship and its cascade delete come from the
 * Transaction mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Entity Framework configuration for the <see cref="TransactionSplit"/> entity.
/// </summary>
public class TransactionSplitConfiguration : IEntityTypeConfiguration<TransactionSplit>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<TransactionSplit> builder)
    {
        builder.ToTable("TransactionSplits");

        builder.HasKey(s => s.Id);

        // Split ids are assigned by the application, never by the database.
        builder.Property(s => s.Id)
            .HasConversion(new Converters.TransactionSplitIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(s => s.TransactionId)
            .HasConversion(new Converters.TransactionIdConverter())
            .IsRequired();

        // Every split must name a category.
        builder.Property(s => s.CategoryId)
            .HasConversion(new Converters.CategoryIdConverter())
            .IsRequired();

        // This uses the same Amount and CurrencyCode column names and the same precision as the
        // parent transaction's amount.
        builder.ComplexProperty(s => s.Amount, amt =>
        {
            amt.Property(m => m.Amount)
                .HasColumnName("Amount")
                .HasPrecision(18, 2)
                .IsRequired();
            amt.Property(m => m.Currency)
                .HasColumnName("CurrencyCode")
                .HasConversion<Converters.CurrencyConverter>()
                .HasMaxLength(3)
                .IsRequired();
        });

        builder.Property(s => s.Memo)
            .HasMaxLength(500);

        // Nullable with the same 18,2 precision as Amount; the split stores its business share as
        // a percentage.
        builder.Property(s => s.BusinessPortion)
            .HasPrecision(18, 2);

        // Not mapped, so it has no column and is never loaded from the database.
        builder.Ignore(s => s.IsBusinessExpense);

        // Required, so each split always has a stored position among its parent's splits.
        builder.Property(s => s.DisplayOrder)
            .IsRequired();

        builder.Ignore(s => s.DomainEvents);

        // This index speeds up loading a transaction's splits by parent id, and the next one
        // speeds up finding splits by category.
        builder.HasIndex(s => s.TransactionId);

        builder.HasIndex(s => s.CategoryId);

        // Transaction relationship is configured from the Transaction side
    }
}
