/*
 * Maps the holding entity to the Holdings table for Entity Framework Core. Ids go through their
 * value converters, and each money value is an owned type flattened into an amount column and a
 * currency column in the same table. Derived properties and domain events are left out of the
 * schema. A holding references a Security with Restrict delete and may reference a
 * WalletConnection with SetNull. A unique index allows one holding per account and security, and a
 * Version token makes concurrent updates to the same row fail rather than overwrite each other.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using RenlaRa.Domain.Investments;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class HoldingConfiguration : IEntityTypeConfiguration<Holding>
{
    public void Configure(EntityTypeBuilder<Holding> builder)
    {
        builder.ToTable("Holdings");

        // Primary Key
        builder.HasKey(h => h.Id);
        // Neither the database nor EF generates the id, so each new Holding must carry its id
        // before it is added.
        builder.Property(h => h.Id)
            .HasConversion<HoldingIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // Foreign Keys
        builder.Property(h => h.AccountId)
            .IsRequired()
            .HasConversion<AccountIdConverter>();

        // SecurityId is also the foreign key of the Security relationship below, whose Restrict
        // rule makes deleting a security fail while any holding still points at it.
        builder.Property(h => h.SecurityId)
            .IsRequired()
            .HasConversion<SecurityIdConverter>();

        // Position
        builder.Property(h => h.Shares)
            .IsRequired()
            .HasPrecision(18, 8); // High precision for fractional shares

        // Cost Basis (Owned Type)
        builder.OwnsOne(h => h.CostBasis, cost =>
        {
            // Owned money values live in the Holdings table, and HasColumnName replaces EF's
            // default CostBasis_Amount style names with plain column names.
            cost.Property(c => c.Amount)
                .HasColumnName("CostBasis")
                .IsRequired()
                .HasPrecision(18, 2);

            cost.Property(c => c.Currency)
                .HasColumnName("CostBasisCurrency")
                .HasMaxLength(3)
                .IsRequired()
                .HasConversion<CurrencyConverter>();
        });

        // Realized Gain/Loss (Owned Type)
        builder.OwnsOne(h => h.TotalRealizedGainLoss, gain =>
        {
            gain.Property(g => g.Amount)
                .HasColumnName("TotalRealizedGainLoss")
                .IsRequired()
                .HasPrecision(18, 2);

            gain.Property(g => g.Currency)
                .HasColumnName("TotalRealizedGainLossCurrency")
                .HasMaxLength(3)
                .IsRequired()
                .HasConversion<CurrencyConverter>();
        });

        // Dates
        builder.Property(h => h.FirstPurchaseDate)
            .IsRequired();

        builder.Property(h => h.LastActivityDate)
            .IsRequired();

        // Current Market Data
        builder.Property(h => h.DateAsOf);

        // Prices keep four decimal places while money amounts keep two, and precision 18 leaves
        // fourteen digits before the point.
        builder.Property(h => h.InstitutionPrice)
            .HasPrecision(18, 4);

        // Institution Value (Owned Type)
        builder.OwnsOne(h => h.InstitutionValue, val =>
        {
            // Unlike cost basis and realized gain, these columns are not marked required, so the
            // institution value, and the vested value below, can be stored as null.
            val.Property(v => v.Amount)
                .HasColumnName("InstitutionValue")
                .HasPrecision(18, 2);

            val.Property(v => v.Currency)
                .HasColumnName("InstitutionValueCurrency")
                .HasMaxLength(3)
                .HasConversion<CurrencyConverter>();
        });

        // Vesting (Optional)
        builder.Property(h => h.VestedQuantity)
            .HasPrecision(18, 8);

        // Vested Value (Owned Type)
        builder.OwnsOne(h => h.VestedValue, vest =>
        {
            vest.Property(v => v.Amount)
                .HasColumnName("VestedValue")
                .HasPrecision(18, 2);

            vest.Property(v => v.Currency)
                .HasColumnName("VestedValueCurrency")
                .HasMaxLength(3)
                .HasConversion<CurrencyConverter>();
        });

        // Plaid Account Identifier
        builder.Property(h => h.PlaidAccountId)
            .HasMaxLength(100);

        // Link to originating WalletConnection (optional). Detaching the connection nulls the
        // link rather than cascading-deleting the holding's audit history.
        builder.Property(h => h.WalletConnectionId)
            .HasConversion<WalletConnectionIdConverter>();
        // No navigation property is given, so the link exists only through the foreign key, and
        // SetNull needs WalletConnectionId to be nullable.
        builder.HasOne<WalletConnection>()
            .WithMany()
            .HasForeignKey(h => h.WalletConnectionId)
            .OnDelete(DeleteBehavior.SetNull);
        builder.HasIndex(h => h.WalletConnectionId);

        // Audit Fields
        builder.Property(h => h.CreatedAt)
            .IsRequired();

        builder.Property(h => h.ModifiedAt)
            .IsRequired();

        // Concurrency Control
        builder.Property(h => h.Version)
            .IsRequired()
            .IsConcurrencyToken();

        // Relationships
        builder.HasOne(h => h.Security)
            .WithMany()
            .HasForeignKey(h => h.SecurityId)
            .OnDelete(DeleteBehavior.Restrict);

        // Ignore computed properties
        builder.Ignore(h => h.DomainEvents);
        // Ignored members get no column, so LINQ queries that filter or sort on them cannot be
        // translated to SQL.
        builder.Ignore(h => h.AverageCostPerShare);
        builder.Ignore(h => h.CurrentValue);
        builder.Ignore(h => h.UnrealizedGainLoss);
        builder.Ignore(h => h.UnrealizedGainLossPercent);
        builder.Ignore(h => h.DayGainLoss);
        builder.Ignore(h => h.IsActive);
        builder.Ignore(h => h.IsClosed);

        // Indexes
        builder.HasIndex(h => h.AccountId);
        builder.HasIndex(h => h.SecurityId);
        // With this unique pair, saving a second holding for the same account and security fails
        // at the database.
        builder.HasIndex(h => new { h.AccountId, h.SecurityId })
            .IsUnique(); // One position per account per security
        builder.HasIndex(h => new { h.AccountId, h.Shares }); // For querying open positions
        builder.HasIndex(h => h.PlaidAccountId); // For Plaid sync lookups
    }
}
