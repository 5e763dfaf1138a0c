/*
 * Maps the marketplace account entity onto the MarketplaceAccounts table for EF Core. Strongly
 * typed ids go through converter classes, and enums are stored as integers. The default currency
 * is flattened into three prefixed columns of the same row. Version acts as an optimistic
 * concurrency token, and domain events and settlements stay out of the table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class MarketplaceAccountConfiguration : IEntityTypeConfiguration<MarketplaceAccount>
{
    public void Configure(EntityTypeBuilder<MarketplaceAccount> builder)
    {
        builder.ToTable("MarketplaceAccounts");
        
        builder.HasKey(m => m.Id);
        // ValueGeneratedNever means the database supplies no key, so the id must already be set on
        // the entity when it is added.
        builder.Property(m => m.Id)
            .HasConversion<MarketplaceAccountIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(m => m.Name)
            .IsRequired()
            .HasMaxLength(200);

        // Enums stored as integers keep their numeric values, so renumbering enum members changes
        // the meaning of existing rows.
        builder.Property(m => m.Platform)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(m => m.SellerId)
            .HasMaxLength(100);

        builder.Property(m => m.StoreUrl)
            .HasMaxLength(500);

        // Only the clearing account reference is required; the sales and tax account columns
        // accept rows without a value.
        builder.Property(m => m.ClearingAccountId)
            .HasConversion<AccountIdConverter>()
            .IsRequired();

        builder.Property(m => m.DefaultSalesAccountId)
            .HasConversion<AccountIdConverter>();

        builder.Property(m => m.TaxClearingAccountId)
            .HasConversion<AccountIdConverter>();

        // A complex property has no key or table of its own, so its three parts become columns on
        // each account row under the names given.
        builder.ComplexProperty(m => m.DefaultCurrency, phb =>
        {
            phb.Property(p => p.Code).HasMaxLength(3).IsRequired().HasColumnName("DefaultCurrencyCode");
            phb.Property(p => p.Symbol).HasMaxLength(5).IsRequired().HasColumnName("DefaultCurrencySymbol");
            phb.Property(p => p.DecimalPlaces).IsRequired().HasColumnName("DefaultCurrencyDecimalPlaces");
        });

        // The column default applies to rows inserted without this value, such as existing rows
        // when a migration adds the column.
        builder.Property(m => m.IsMarketplaceFacilitator)
            .IsRequired()
            .HasDefaultValue(true);

        builder.Property(m => m.EnableAccrualSplitting)
            .IsRequired()
            .HasDefaultValue(true);

        builder.Property(m => m.Status)
            .IsRequired()
            .HasConversion<int>();

        // No conversion is configured here, so whatever value the entity holds is written as is,
        // up to 2000 characters.
        builder.Property(m => m.ApiKeyEncrypted)
            .HasMaxLength(2000);

        builder.Property(m => m.RefreshTokenEncrypted)
            .HasMaxLength(2000);

        builder.Property(m => m.SyncStatus)
            .IsRequired()
            .HasConversion<int>();

        // EF Core puts the original Version in the WHERE clause of updates and deletes and throws
        // DbUpdateConcurrencyException when no row matches. It is not a row version, so the
        // database does not change it.
        builder.Property(m => m.Version)
            .IsConcurrencyToken();
        
        builder.Property(m => m.CreatedAt)
            .IsRequired();
        
        builder.Property(m => m.ModifiedAt)
            .IsRequired();

        // These indexes are not unique and only speed up filtering by platform, status or clearing
        // account.
        builder.HasIndex(m => m.Platform);
        builder.HasIndex(m => m.Status);
        builder.HasIndex(m => m.ClearingAccountId);

        // Ignored members get no column or relationship, so EF Core neither loads nor saves them
        // with the account.
        builder.Ignore(m => m.DomainEvents);
        builder.Ignore(m => m.Settlements);
    }
}
