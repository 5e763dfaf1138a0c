/*
 * Stores a per-unit cost for each SKU on each platform in MarketplaceProductCosts. The cost's
 * amount and currency are split into two columns of the same row. A unique index lets each SKU
 * hold one cost per platform.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class MarketplaceProductCostConfiguration : IEntityTypeConfiguration<MarketplaceProductCost>
{
    public void Configure(EntityTypeBuilder<MarketplaceProductCost> builder)
    {
        builder.ToTable("MarketplaceProductCosts");
        
        builder.HasKey(p => p.Id);
        builder.Property(p => p.Id)
            .HasConversion<MarketplaceProductCostIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(p => p.Sku)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(p => p.Platform)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(p => p.ProductName)
            .HasMaxLength(500);

        builder.ComplexProperty(p => p.CostPerUnit, m =>
        {
            // Precision 18,2 keeps two decimal places, so an amount such as 12.345 cannot be
            // stored as given.
            m.Property(p => p.Amount).HasColumnName("CostPerUnit").HasPrecision(18, 2).IsRequired();
            // The currency passes through CurrencyConverter into CostCurrencyCode, capped at three
            // characters.
            m.Property(p => p.Currency).HasConversion<CurrencyConverter>().HasMaxLength(3).IsRequired().HasColumnName("CostCurrencyCode");
        });
        
        builder.Property(p => p.CreatedAt)
            .IsRequired();
        
        builder.Property(p => p.ModifiedAt)
            .IsRequired();

        builder.Property(p => p.Version)
            .IsConcurrencyToken();

        // A second row with the same SKU and platform fails at the database, while the same SKU on
        // another platform is allowed.
        builder.HasIndex(p => new { p.Sku, p.Platform }).IsUnique();
    }
}
