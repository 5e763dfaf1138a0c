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

        // Ids are assigned by the domain before saving, so the database must never generate them;
        // the converter stores the typed id as its underlying column value.
        builder.Property(s => s.Id)
            .HasConversion(new Converters.TransactionSplitIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(s => s.TransactionId)
            .HasConversion(new Converters.TransactionIdConverter())
            .IsRequired();

        builder.Property(s => s.CategoryId)
            .HasConversion(new Converters.CategoryIdConverter())
            .IsRequired();

        // Amount and currency share one complex property, so both columns are always written
        // together and neither may be null.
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

        // Nullable with the same 18,2 precision as Amount, so a business share never carries more
        // decimal places than the split total.
        builder.Property(s => s.BusinessAmount)
            .HasPrecision(18, 2);

        builder.Property(s => s.IsBusinessExpense)
            .IsRequired();

        builder.Property(s => s.VendorId)
            .HasConversion(new Converters.VendorIdConverter());

        builder.Property(s => s.BusinessId)
            .HasConversion(new Converters.BusinessIdConverter());

        builder.Property(s => s.SortOrder)
            .IsRequired();

        builder.Ignore(s => s.DomainEvents);
        // Saving a split whose Version no longer matches the stored row throws a concurrency
        // exception instead of overwriting another change.
        builder.Property(s => s.Version).IsConcurrencyToken();

        // Backs the cascade foreign key declared on the Transaction side, so loading or deleting a
        // transaction's splits avoids a table scan.
        builder.HasIndex(s => s.TransactionId);

        builder.HasIndex(s => s.CategoryId);

        // Transaction relationship is configured from the Transaction side
    }
}
