/*
 * Maps Amazon invoices with two cascading links. Each invoice belongs to a capture through
 * CaptureId and owns its item rows through their InvoiceId, so deleting a capture removes its
 * invoices and, in turn, their items.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonInvoice to the AmazonInvoices table; its items are a child table deleted with it.
/// </summary>
public class AmazonInvoiceConfiguration : IEntityTypeConfiguration<AmazonInvoice>
{
    public void Configure(EntityTypeBuilder<AmazonInvoice> builder)
    {
        builder.ToTable("AmazonInvoices");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(i => i.OrderId).IsRequired().HasMaxLength(50);
        builder.Property(i => i.Subtotal).HasPrecision(18, 2);
        builder.Property(i => i.ShippingCost).HasPrecision(18, 2);
        builder.Property(i => i.Tax).HasPrecision(18, 2);
        builder.Property(i => i.TotalCharged).HasPrecision(18, 2);
        builder.Property(i => i.CardLast4).HasMaxLength(4);
        builder.Property(i => i.ShippingAddress).HasMaxLength(1000);
        builder.Property(i => i.ShipmentId).HasMaxLength(100);

        // The capture relationship has no navigation on either side; only the CaptureId column and
        // its foreign key tie an invoice to its capture.
        builder.HasOne<AmazonCapture>()
            .WithMany()
            .HasForeignKey(i => i.CaptureId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasMany(i => i.Items)
            .WithOne()
            .HasForeignKey(item => item.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);
        // EF reads and writes the Items backing field directly, not the property.
        builder.Navigation(i => i.Items).UsePropertyAccessMode(PropertyAccessMode.Field);

        // OrderId is indexed but not unique, so several invoices may carry the same order id.
        builder.HasIndex(i => i.OrderId);
    }
}
