/*
 * Maps vehicles for EF Core with an id assigned in code, a required name, and length caps on the
 * make, model and notes columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Vehicle to the Vehicles table.
/// </summary>
public class VehicleConfiguration : IEntityTypeConfiguration<Vehicle>
{
    public void Configure(EntityTypeBuilder<Vehicle> builder)
    {
        builder.ToTable("Vehicles");

        builder.HasKey(e => e.Id);
        // No value is generated on insert, so the Id set in code is the one stored.
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(v => v.Name).IsRequired().HasMaxLength(200);
        builder.Property(v => v.Make).HasMaxLength(100);
        builder.Property(v => v.Model).HasMaxLength(100);
        builder.Property(v => v.Notes).HasMaxLength(2000);
    }
}
