/*
 * Stores services with ids the application assigns, a required name, a bounded description, unit
 * label and code, and the default rate as DefaultRate and DefaultRateCurrency columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Services;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Service to the Services table.
/// </summary>
public class ServiceConfiguration : IEntityTypeConfiguration<Service>
{
    public void Configure(EntityTypeBuilder<Service> builder)
    {
        builder.ToTable("Services");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.Name).IsRequired().HasMaxLength(200);
        builder.Property(s => s.Description).HasMaxLength(2000);
        builder.Property(s => s.UnitLabel).HasMaxLength(50);
        builder.Property(s => s.Code).HasMaxLength(50);
        builder.HasMoney(s => s.DefaultRate, "DefaultRate");

        // The index is not unique, so duplicate names are allowed while name lookups stay indexed.
        builder.HasIndex(s => s.Name);
    }
}
