/*
 * Maps one invoice line per row, keyed by an assigned Id. The invoice mapping sets its InvoiceId
 * foreign key and delete cascade; this mapping sets only the description, ASIN and seller lengths
 * and the price precision.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonInvoiceItem to the AmazonInvoiceItems table.
/// </summary>
public class AmazonInvoiceItemConfiguration : IEntityTypeConfiguration<AmazonInvoiceItem>
{
    public void Configure(EntityTypeBuilder<AmazonInvoiceItem> builder)
    {
        builder.ToTable("AmazonInvoiceItems");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(i => i.Description).IsRequired().HasMaxLength(1000);
        builder.Property(i => i.ASIN).HasMaxLength(20);
        // Both prices keep 18 digits in all, 2 of them after the point.
        builder.Property(i => i.UnitPrice).HasPrecision(18, 2);
        builder.Property(i => i.TotalPrice).HasPrecision(18, 2);
        builder.Property(i => i.SellerName).HasMaxLength(200);
    }
}
