/*
 * Maps the Settlement aggregate onto the Settlements table for Entity Framework Core. Strongly
 * typed IDs pass through value converters, and enums are stored as integers. Each money value
 * object becomes an amount column and a three-letter currency column on the same row. Settlement
 * lines are a child collection that is deleted along with its settlement, and a unique index
 * allows only one row for each external settlement per marketplace account.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Common;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class SettlementConfiguration : IEntityTypeConfiguration<Settlement>
{
    public void Configure(EntityTypeBuilder<Settlement> builder)
    {
        builder.ToTable("Settlements");

        builder.HasKey(s => s.Id);

        // ValueGeneratedNever means EF Core will not create keys, so the domain must assign the Id
        // before the entity is added. The converter turns the typed ID into the stored column
        // type.
        builder.Property(s => s.Id)
            .HasColumnName("Id")
            .HasConversion<SettlementIdConverter>()
            .ValueGeneratedNever();

        builder.Property(s => s.MarketplaceAccountId)
            .HasConversion<MarketplaceAccountIdConverter>()
            .IsRequired();

        builder.Property(s => s.ExternalSettlementId)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(s => s.ExternalGroupId)
            .HasMaxLength(100);

        // Stored as the enum's integer value, so renumbering or reordering the enum members would
        // change the meaning of rows already saved.
        builder.Property(s => s.Status)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(s => s.ImportSource)
            .IsRequired()
            .HasConversion<int>();

        // This is a database default. EF Core leaves the column out of the insert while the value
        // is the CLR default false, so new rows are stored as false either way.
        builder.Property(s => s.IsReconciled)
            .IsRequired()
            .HasDefaultValue(false);

        builder.Property(s => s.MatchedDepositTransactionId)
            .HasConversion<TransactionIdConverter>();

        // Complex properties share the Settlements row and cannot be null. The explicit column
        // names replace EF Core's default prefixed names. Precision 18,2 keeps two decimal places,
        // so an amount such as 10.125 is not stored exactly.
        builder.ComplexProperty(s => s.NetPayout, m =>
        {
            m.Property(p => p.Amount)
                .HasColumnName("NetPayout")
                .HasPrecision(18, 2)
                .IsRequired();

            m.Property(p => p.Currency)
                .HasColumnName("NetPayoutCurrency")
                .HasConversion<CurrencyConverter>()
                .HasMaxLength(3)
                .IsRequired();
        });

        builder.ComplexProperty(s => s.GrossSales, m =>
        {
            m.Property(p => p.Amount).HasColumnName("GrossSales").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("GrossSalesCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        builder.ComplexProperty(s => s.TotalFees, m =>
        {
            m.Property(p => p.Amount).HasColumnName("TotalFees").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("TotalFeesCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        builder.ComplexProperty(s => s.TotalRefunds, m =>
        {
            m.Property(p => p.Amount).HasColumnName("TotalRefunds").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("TotalRefundsCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        builder.ComplexProperty(s => s.TotalTax, m =>
        {
            m.Property(p => p.Amount).HasColumnName("TotalTax").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("TotalTaxCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        // Optional value objects using OwnsOne
        builder.OwnsOne(s => s.CalculatedNet, m =>
        {
            m.Property(p => p.Amount).HasColumnName("CalculatedNet").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("CalculatedNetCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        builder.OwnsOne(s => s.RoundingVariance, m =>
        {
            m.Property(p => p.Amount).HasColumnName("RoundingVariance").HasPrecision(18, 2);
            m.Property(p => p.Currency).HasColumnName("RoundingVarianceCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3);
        });

        builder.Property(s => s.ImportNotes)
            .HasMaxLength(2000);

        // The original value is compared in the WHERE clause of updates and deletes. If another
        // save changed it first, no row matches and SaveChanges throws
        // DbUpdateConcurrencyException. EF Core does not change the value itself under this
        // configuration.
        builder.Property(s => s.Version)
            .IsConcurrencyToken();

        builder.Property(s => s.CreatedAt).IsRequired();
        builder.Property(s => s.ModifiedAt).IsRequired();

        // Indexes
        builder.HasIndex(s => new { s.MarketplaceAccountId, s.ExternalSettlementId })
            .IsUnique();
        builder.HasIndex(s => s.MarketplaceAccountId);
        builder.HasIndex(s => s.PeriodStart);
        builder.HasIndex(s => s.Status);
        builder.HasIndex(s => s.DepositDate);
        // This composite index serves lookups of one account's settlements by period range.
        builder.HasIndex(s => new { s.MarketplaceAccountId, s.PeriodStart, s.PeriodEnd });

        // SettlementLine child entity
        builder.HasMany(s => s.Lines)
            .WithOne()
            .HasForeignKey(l => l.SettlementId)
            .OnDelete(DeleteBehavior.Cascade);

        // Ignore domain events
        builder.Ignore(s => s.DomainEvents);
    }
}
