/*
 * Stores invoices with ids the application assigns, bounded text fields, a four-decimal tax rate
 * and the paid amount as an amount-plus-currency pair. Invoices have a restricted link to
 * customers and one-to-many links to line items and payments. Both child links delete with the
 * invoice and are read through backing fields.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Invoice to the Invoices table; line items and payments are child tables deleted with it.
/// </summary>
public class InvoiceConfiguration : IEntityTypeConfiguration<Invoice>
{
    public void Configure(EntityTypeBuilder<Invoice> builder)
    {
        builder.ToTable("Invoices");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(i => i.InvoiceNumber).IsRequired().HasMaxLength(50);
        builder.Property(i => i.Notes).HasMaxLength(4000);
        builder.Property(i => i.Terms).HasMaxLength(4000);
        builder.Property(i => i.CustomerReference).HasMaxLength(200);
        builder.Property(i => i.VoidReason).HasMaxLength(1000);
        // Precision 9 with scale 4 allows values up to 99999.9999, so both 0.0825 and 8.25 fit.
        builder.Property(i => i.TaxRate).HasPrecision(9, 4);
        builder.HasMoney(i => i.AmountPaid, "AmountPaid");

        // Restrict means a customer who still has invoices cannot be deleted. There is no
        // navigation from invoice to customer.
        builder.HasOne<Customer>()
            .WithMany()
            .HasForeignKey(i => i.CustomerId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasMany(i => i.LineItems)
            .WithOne()
            .HasForeignKey(l => l.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(i => i.LineItems).UsePropertyAccessMode(PropertyAccessMode.Field);

        builder.HasMany(i => i.Payments)
            .WithOne()
            .HasForeignKey(p => p.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(i => i.Payments).UsePropertyAccessMode(PropertyAccessMode.Field);

        // Invoice numbers must be unique across all invoices, so saving a duplicate number fails
        // at the database.
        builder.HasIndex(i => i.InvoiceNumber).IsUnique();
        builder.HasIndex(i => i.CustomerId);
        builder.HasIndex(i => i.Status);
    }
}
