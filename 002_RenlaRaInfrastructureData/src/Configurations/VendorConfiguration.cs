/*
 * Maps vendors for EF Core. Scalar columns get length caps and the name is required. The address
 * is an owned type whose parts are stored in columns of the vendor's own row, with each part read
 * and written through a named backing field. The name is indexed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Vendor to the Vendors table; the optional address is stored as prefixed columns on the same row.
/// </summary>
public class VendorConfiguration : IEntityTypeConfiguration<Vendor>
{
    public void Configure(EntityTypeBuilder<Vendor> builder)
    {
        builder.ToTable("Vendors");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(v => v.Name).IsRequired().HasMaxLength(200);
        builder.Property(v => v.ContactName).HasMaxLength(200);
        builder.Property(v => v.Email).HasMaxLength(255);
        builder.Property(v => v.Phone).HasMaxLength(50);
        // This mapping only caps the stored text at 500 characters and applies no conversion of
        // its own.
        builder.Property(v => v.EncryptedTaxId).HasMaxLength(500);
        builder.Property(v => v.Notes).HasMaxLength(4000);
        builder.Property(v => v.Website).HasMaxLength(500);
        builder.Property(v => v.AccountNumber).HasMaxLength(50);

        // Each HasColumnName below overrides the default owned-column name, so the address parts
        // appear as AddressLine1, AddressCity and so on.
        builder.OwnsOne(v => v.Address, address =>
        {
            // HasField names the backing field EF Core uses for the property, and model building
            // fails if no field by that exact name exists on the address type.
            address.Property(a => a.Line1).HasField("_line1").HasColumnName("AddressLine1").HasMaxLength(200);
            address.Property(a => a.Line2).HasField("_line2").HasColumnName("AddressLine2").HasMaxLength(200);
            address.Property(a => a.City).HasField("_city").HasColumnName("AddressCity").HasMaxLength(100);
            address.Property(a => a.State).HasField("_state").HasColumnName("AddressState").HasMaxLength(50);
            address.Property(a => a.PostalCode).HasField("_postalCode").HasColumnName("AddressPostalCode").HasMaxLength(20);
            address.Property(a => a.Country).HasField("_country").HasColumnName("AddressCountry").HasMaxLength(50);
        });

        // The index is not unique, so two vendors may share a name.
        builder.HasIndex(v => v.Name);
    }
}
