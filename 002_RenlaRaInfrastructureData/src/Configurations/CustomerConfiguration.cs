/*
 * Maps the Customer entity onto the Customers table for Entity Framework Core, setting column
 * names, lengths, required flags, conversions and indexes. Each builder call in Configure adds to
 * the model and does no per-query work. Both addresses are owned types, so their properties become
 * columns of the Customers table under Billing- and Shipping-prefixed names. Domain events and
 * computed values are excluded, so only stored state round-trips. Version serves as an optimistic
 * concurrency token.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Customers;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class CustomerConfiguration : IEntityTypeConfiguration<Customer>
{
    public void Configure(EntityTypeBuilder<Customer> builder)
    {
        builder.ToTable("Customers");

        builder.HasKey(c => c.Id);

        // CustomerIdConverter turns the wrapped id into a column named Id. ValueGeneratedNever
        // means EF expects the caller to assign the key before insert and never reads one back
        // from the database.
        builder.Property(c => c.Id)
                    .HasConversion<CustomerIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // Name is the only free-text field marked required, so saving a null Name fails. The other
        // string limits below only bound column size.
        builder.Property(c => c.Name)
               .IsRequired()
               .HasMaxLength(200);

        builder.Property(c => c.ContactName)
               .HasMaxLength(200);

        builder.Property(c => c.Email)
               .HasMaxLength(255);

        builder.Property(c => c.Phone)
               .HasMaxLength(50);

        builder.Property(c => c.Website)
               .HasMaxLength(500);

        builder.Property(c => c.AccountNumber)
               .HasMaxLength(50);

        builder.Property(c => c.TaxId)
               .HasMaxLength(50);

        builder.Property(c => c.Notes)
               .HasMaxLength(4000);

        // Billing address (owned type)
        builder.OwnsOne(c => c.BillingAddress, address =>
        {
            // The prefixed column names stop the billing and shipping copies of the same address
            // property from colliding in the shared Customers table.
            address.Property(a => a.Line1)
                   .HasMaxLength(200)
                   .HasColumnName("BillingLine1");

            address.Property(a => a.Line2)
                   .HasMaxLength(200)
                   .HasColumnName("BillingLine2");

            address.Property(a => a.City)
                   .HasMaxLength(100)
                   .HasColumnName("BillingCity");

            address.Property(a => a.State)
                   .HasMaxLength(50)
                   .HasColumnName("BillingState");

            address.Property(a => a.PostalCode)
                   .HasMaxLength(20)
                   .HasColumnName("BillingPostalCode");

            address.Property(a => a.Country)
                   .HasMaxLength(50)
                   .HasColumnName("BillingCountry");
        });

        // Shipping address (owned type)
        builder.OwnsOne(c => c.ShippingAddress, address =>
        {
            // This block mirrors the billing mapping with the Shipping prefix. If a length changes
            // in one block but not the other, the two addresses get different limits.
            address.Property(a => a.Line1)
                   .HasMaxLength(200)
                   .HasColumnName("ShippingLine1");

            address.Property(a => a.Line2)
                   .HasMaxLength(200)
                   .HasColumnName("ShippingLine2");

            address.Property(a => a.City)
                   .HasMaxLength(100)
                   .HasColumnName("ShippingCity");

            address.Property(a => a.State)
                   .HasMaxLength(50)
                   .HasColumnName("ShippingState");

            address.Property(a => a.PostalCode)
                   .HasMaxLength(20)
                   .HasColumnName("ShippingPostalCode");

            address.Property(a => a.Country)
                   .HasMaxLength(50)
                   .HasColumnName("ShippingCountry");
        });

        builder.Property(c => c.ShippingAddressSameAsBilling)
               .IsRequired()
               .HasDefaultValue(true);

        // The enum is stored as its integer value. Renaming members does no harm, but renumbering
        // them would make existing rows read as different terms.
        builder.Property(c => c.DefaultPaymentTerms)
               .IsRequired()
               .HasConversion<int>();

        // No facets are set here, so the column type and nullability come from EF conventions for
        // the property's CLR type.
        builder.Property(c => c.CustomPaymentTermsDays);

        builder.Property(c => c.IsActive)
               .IsRequired()
               .HasDefaultValue(true);

        builder.Property(c => c.CreatedAt)
               .IsRequired();

        builder.Property(c => c.ModifiedAt)
               .IsRequired();

        // EF adds the loaded Version to the WHERE clause of updates and deletes. If another writer
        // changed the row, no row matches and SaveChanges throws DbUpdateConcurrencyException.
        builder.Property(c => c.Version)
               .IsRequired()
               .IsConcurrencyToken();

        // Ignore domain events (not persisted)
        builder.Ignore(c => c.DomainEvents);

        // Computed properties (not persisted)
        builder.Ignore(c => c.EffectivePaymentTermsDays);
        builder.Ignore(c => c.DisplayName);
        builder.Ignore(c => c.Summary);
        builder.Ignore(c => c.EffectiveShippingAddress);

        // Indexes
        builder.HasIndex(c => c.Name);
        builder.HasIndex(c => c.Email);
        builder.HasIndex(c => c.IsActive);
        builder.HasIndex(c => new { c.IsActive, c.Name });  // Composite for list queries
    }
}
