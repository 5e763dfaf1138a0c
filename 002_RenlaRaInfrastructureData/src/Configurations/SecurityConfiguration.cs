/*
 * Stores securities with ids the application assigns, bounded identifier and text columns, and
 * optional last and previous-close prices at eight decimals. Securities have a one-to-many link to
 * price history entries, which are deleted with the security.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Security to the Securities table; its price history is a child table deleted with it.
/// </summary>
public class SecurityConfiguration : IEntityTypeConfiguration<Security>
{
    public void Configure(EntityTypeBuilder<Security> builder)
    {
        builder.ToTable("Securities");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.Symbol).IsRequired().HasMaxLength(50);
        builder.Property(s => s.Name).IsRequired().HasMaxLength(500);
        builder.Property(s => s.Exchange).HasMaxLength(50);
        builder.Property(s => s.Cusip).HasMaxLength(20);
        builder.Property(s => s.Isin).HasMaxLength(20);
        builder.Property(s => s.Sedol).HasMaxLength(20);
        builder.Property(s => s.PlaidSecurityId).HasMaxLength(100);
        builder.Property(s => s.Notes).HasMaxLength(4000);
        // Passing scale 8 keeps prices to eight decimals, and both columns of each pair are
        // nullable.
        builder.HasOptionalMoney(s => s.LastPrice, "LastPrice", 8);
        builder.HasOptionalMoney(s => s.PreviousClosePrice, "PreviousClosePrice", 8);

        builder.HasMany(s => s.PriceHistoryEntries)
            .WithOne()
            .HasForeignKey(p => p.SecurityId)
            .OnDelete(DeleteBehavior.Cascade);
        // The backing field is named explicitly as _priceHistory, and EF Core reads and writes it
        // directly.
        builder.Navigation(s => s.PriceHistoryEntries)
            .HasField("_priceHistory")
            .UsePropertyAccessMode(PropertyAccessMode.Field);

        // The index is not unique, so two securities may share a symbol.
        builder.HasIndex(s => s.Symbol);
    }
}
