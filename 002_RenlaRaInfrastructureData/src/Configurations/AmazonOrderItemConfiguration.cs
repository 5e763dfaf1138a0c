/*
 * Maps each Amazon order item to a row with an assigned Id, limits on title, ASIN, seller and
 * category text, and a two-decimal unit price, item total and tax. The order mapping sets the link
 * to its order and the delete cascade.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonOrderItem to the AmazonOrderItems table.
/// </summary>
public class AmazonOrderItemConfiguration : IEntityTypeConfiguration<AmazonOrderItem>
{
    public void Configure(EntityTypeBuilder<AmazonOrderItem> builder)
    {
        builder.ToTable("AmazonOrderItems");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(i => i.ProductTitle).IsRequired().HasMaxLength(1000);
        builder.Property(i => i.ASIN).HasMaxLength(20);
        builder.Property(i => i.UnitPrice).HasPrecision(18, 2);
        builder.Property(i => i.ItemTotal).HasPrecision(18, 2);
        builder.Property(i => i.Tax).HasPrecision(18, 2);
        builder.Property(i => i.Seller).HasMaxLength(200);
        builder.Property(i => i.AmazonCategory).HasMaxLength(500);
    }
}
