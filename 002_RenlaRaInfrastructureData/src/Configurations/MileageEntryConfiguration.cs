/*
 * Maps mileage entries to the MileageEntries table, unwrapping the strongly typed ids with inline
 * conversions. Each entry points at a vehicle through a foreign key that has no navigation
 * property. Numeric columns carry explicit precision for miles, rate and odometer readings.
 * Derived members and domain events stay unmapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class MileageEntryConfiguration : IEntityTypeConfiguration<MileageEntry>
{
    public void Configure(EntityTypeBuilder<MileageEntry> builder)
    {
        builder.ToTable("MileageEntries");
        
        builder.HasKey(m => m.Id);
        // The id is stored as its Value and rebuilt with new MileageEntryId on read, the same
        // pattern used for VehicleId below.
        builder.Property(m => m.Id)
            .HasConversion(id => id.Value, value => new MileageEntryId(value))
            .HasColumnName("Id");

        builder.Property(m => m.VehicleId)
            .HasConversion(id => id.Value, value => new VehicleId(value))
            .IsRequired();

        // Configure relationship to Vehicle entity
        builder.HasOne<Vehicle>()
            .WithMany()
            .HasForeignKey(m => m.VehicleId)
            .OnDelete(DeleteBehavior.Restrict); // Cannot delete vehicle if it has mileage

        builder.Property(m => m.Date)
            .IsRequired();

        builder.Property(m => m.StartLocation)
            .HasMaxLength(200);

        builder.Property(m => m.EndLocation)
            .HasMaxLength(200);

        builder.Property(m => m.Purpose)
            .IsRequired()
            .HasMaxLength(200);

        // Precision 10,2 allows up to eight whole digits and two decimals, for example 12345678.99
        // miles.
        builder.Property(m => m.Miles)
            .IsRequired()
            .HasPrecision(10, 2);

        builder.Property(m => m.IsRoundTrip)
            .IsRequired()
            .HasDefaultValue(false);

        // Precision 6,4 keeps four decimals with at most two whole digits, so 0.6700 fits and 100
        // does not.
        builder.Property(m => m.RatePerMile)
            .IsRequired()
            .HasPrecision(6, 4);

        builder.Property(m => m.Notes)
            .HasMaxLength(500);

        // Odometer readings keep one decimal place, for example 45210.3.
        builder.Property(m => m.OdometerStart).HasPrecision(12, 1);
        builder.Property(m => m.OdometerEnd).HasPrecision(12, 1);
        builder.Property(m => m.IsBusiness).IsRequired().HasDefaultValue(true);
        // ProjectId is a plain column with no relationship configured; it is only indexed below.
        builder.Property(m => m.ProjectId);

        builder.Property(m => m.CreatedAt)
            .IsRequired();
        
        builder.Property(m => m.ModifiedAt)
            .IsRequired();

        builder.Property(m => m.Version)
            .IsRequired()
            .IsConcurrencyToken();

        builder.HasIndex(m => m.Date);
        builder.HasIndex(m => m.VehicleId);
        builder.HasIndex(m => m.ProjectId);
        // This composite index serves lookups on date together with vehicle, with date as the
        // leading column.
        builder.HasIndex(m => new { m.Date, m.VehicleId });

        // Ignore computed properties and domain events
        builder.Ignore(m => m.EffectiveMiles);
        // Ignored members have no column, so queries cannot filter or sort on them in SQL.
        builder.Ignore(m => m.DeductionAmount);
        builder.Ignore(m => m.Deduction);
        builder.Ignore(m => m.DomainEvents);
    }
}
