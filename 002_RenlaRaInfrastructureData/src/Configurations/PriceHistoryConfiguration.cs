/*
 * Maps price history rows for a security, each keyed by its own id and dated by PriceDate, onto
 * the PriceHistory table. The close, open, high and low prices are each an owned money object
 * split into an amount column and a currency column in the same table. Only the close price is
 * required. The other three stay nullable. Indexes cover security, date, and security plus date.
 * The composite index is not unique, so the schema allows several rows for one security on one
 * date.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// EF Core configuration for PriceHistory entity.
/// </summary>
public class PriceHistoryConfiguration : IEntityTypeConfiguration<PriceHistory>
{
    public void Configure(EntityTypeBuilder<PriceHistory> builder)
    {
        builder.ToTable("PriceHistory");

        builder.HasKey(p => p.Id);

        // The database never generates this key, so callers must assign Id before inserting.
        builder.Property(p => p.Id)
            .HasConversion(new Converters.PriceHistoryIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(p => p.SecurityId)
            .IsRequired()
            .HasConversion(new Converters.SecurityIdConverter());

        // Required, so every price row carries a date for the date-range index.
        builder.Property(p => p.PriceDate)
            .IsRequired();

        // ClosePrice money object
        builder.OwnsOne(p => p.ClosePrice, price =>
        {
            // Precision 18, scale 8 keeps 10 integer digits and 8 fractional ones, so small
            // per-unit prices such as 0.00012345 survive.
            price.Property(pr => pr.Amount)
                .HasColumnName("ClosePrice")
                .IsRequired()
                .HasPrecision(18, 8);

            // The currency is converted to at most three characters, and both close columns are
            // non-nullable.
            price.Property(pr => pr.Currency)
                .HasColumnName("ClosePriceCurrency")
                .HasMaxLength(3)
                .IsRequired()
                .HasConversion(new Converters.CurrencyConverter());
        });

        // OpenPrice money object (optional)
        builder.OwnsOne(p => p.OpenPrice, price =>
        {
            // Neither open column is required, so when both are null EF loads OpenPrice as null
            // instead of an empty object.
            price.Property(pr => pr.Amount)
                .HasColumnName("OpenPrice")
                .HasPrecision(18, 8);

            price.Property(pr => pr.Currency)
                .HasColumnName("OpenPriceCurrency")
                .HasMaxLength(3)
                .HasConversion(new Converters.CurrencyConverter());
        });

        // HighPrice money object (optional)
        builder.OwnsOne(p => p.HighPrice, price =>
        {
            // Same optional pattern as the open price, with its own pair of columns.
            price.Property(pr => pr.Amount)
                .HasColumnName("HighPrice")
                .HasPrecision(18, 8);

            price.Property(pr => pr.Currency)
                .HasColumnName("HighPriceCurrency")
                .HasMaxLength(3)
                .HasConversion(new Converters.CurrencyConverter());
        });

        // LowPrice money object (optional)
        builder.OwnsOne(p => p.LowPrice, price =>
        {
            // Same optional pattern again, with LowPrice and LowPriceCurrency columns.
            price.Property(pr => pr.Amount)
                .HasColumnName("LowPrice")
                .HasPrecision(18, 8);

            price.Property(pr => pr.Currency)
                .HasColumnName("LowPriceCurrency")
                .HasMaxLength(3)
                .HasConversion(new Converters.CurrencyConverter());
        });

        // Volume is mapped by convention, and its nullability follows the CLR type.
        builder.Property(p => p.Volume);

        // The source label is limited to 50 characters.
        builder.Property(p => p.Source)
            .HasMaxLength(50);

        builder.Property(p => p.CreatedAt)
            .IsRequired();

        builder.Property(p => p.ModifiedAt)
            .IsRequired();

        // Domain events are excluded from the table.
        builder.Ignore(p => p.DomainEvents);

        // Indexes
        // SecurityId - frequently filtered/joined
        builder.HasIndex(p => p.SecurityId);

        // Composite index on SecurityId + PriceDate
        builder.HasIndex(p => new { p.SecurityId, p.PriceDate });

        // PriceDate - for date range queries
        builder.HasIndex(p => p.PriceDate);
    }
}
