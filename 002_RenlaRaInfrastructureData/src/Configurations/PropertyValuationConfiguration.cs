/*
 * Maps property valuations, which are dated estimates of an account's value, onto the
 * PropertyValuations table. The consensus value is a complex property whose amount and currency
 * become two columns in the same row. Sources is persisted only as the SourcesJson string. Version
 * is a concurrency token, so updates and deletes include its original value and fail with a
 * concurrency exception when the row changed since it was loaded. Indexes serve lookups by account
 * and by account and date.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// EF Core configuration for PropertyValuation entity.
/// </summary>
public class PropertyValuationConfiguration : IEntityTypeConfiguration<PropertyValuation>
{
    public void Configure(EntityTypeBuilder<PropertyValuation> builder)
    {
        builder.ToTable("PropertyValuations");

        // Primary Key
        builder.HasKey(pv => pv.Id);
        // ValueGeneratedNever means the domain assigns Id before the entity is added.
        builder.Property(pv => pv.Id)
            .HasColumnName("Id")
            .HasConversion(new Converters.PropertyValuationIdConverter())
            .ValueGeneratedNever();

        // AccountId - Required, Indexed
        builder.Property(pv => pv.AccountId)
            .HasColumnName("AccountId")
            .HasConversion(new Converters.AccountIdConverter())
            .IsRequired();

        // ValuationDate
        builder.Property(pv => pv.ValuationDate)
            .HasColumnName("ValuationDate")
            .IsRequired();

        // ConsensusValue - Money complex type
        builder.ComplexProperty(pv => pv.ConsensusValue, cv =>
        {
            // A complex property has no key of its own and is always present, so the amount is
            // stored with scale 2 as the ConsensusValue column.
            cv.Property(m => m.Amount)
                .HasColumnName("ConsensusValue")
                .HasPrecision(18, 2)
                .IsRequired();
            // The currency goes into a column named CurrencyCode, not ConsensusValueCurrency, and
            // is limited to three characters.
            cv.Property(m => m.Currency)
                .HasColumnName("CurrencyCode")
                .HasConversion(new Converters.CurrencyConverter())
                .HasMaxLength(3)
                .IsRequired();
        });

        // Method
        builder.Property(pv => pv.Method)
            .HasColumnName("Method")
            .IsRequired();

        // Confidence
        builder.Property(pv => pv.Confidence)
            .HasColumnName("Confidence")
            .IsRequired();

        // Sources - JSON serialized
        builder.Property(pv => pv.SourcesJson)
            .HasColumnName("Sources")
            .IsRequired(false);
        // Only the SourcesJson string column is stored, and the Sources property itself has no
        // column.
        builder.Ignore(pv => pv.Sources);

        // Notes
        builder.Property(pv => pv.Notes)
            .HasColumnName("Notes")
            .HasMaxLength(1000)
            .IsRequired(false);

        // Audit fields
        builder.Property(pv => pv.CreatedAt)
            .IsRequired();
        // Both audit timestamps are non-nullable columns.
        builder.Property(pv => pv.ModifiedAt)
            .IsRequired();

        // Concurrency
        builder.Property(pv => pv.Version)
            .IsRequired()
            .IsConcurrencyToken(true);

        // Indexes
        builder.HasIndex(pv => pv.AccountId);
        // This composite index is not unique, so one account may have several valuations on the
        // same date.
        builder.HasIndex(pv => new { pv.AccountId, pv.ValuationDate });

        // Ignore domain events (not persisted)
        builder.Ignore(pv => pv.DomainEvents);
    }
}
