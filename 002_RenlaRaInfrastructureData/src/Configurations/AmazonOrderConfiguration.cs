/*
 * Maps Amazon orders. Every order needs an order id, a shipment id and a signature, and money
 * columns keep two decimals. Its items are a child table, reached through the Items backing field
 * and deleted with the order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonOrder to the AmazonOrders table; its items are a child table deleted with it.
/// </summary>
public class AmazonOrderConfiguration : IEntityTypeConfiguration<AmazonOrder>
{
    public void Configure(EntityTypeBuilder<AmazonOrder> builder)
    {
        builder.ToTable("AmazonOrders");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(o => o.OrderId).IsRequired().HasMaxLength(50);
        builder.Property(o => o.ShipmentId).IsRequired().HasMaxLength(100);
        builder.Property(o => o.OrderSignature).IsRequired().HasMaxLength(200);
        builder.Property(o => o.SubTotal).HasPrecision(18, 2);
        builder.Property(o => o.ShippingTotal).HasPrecision(18, 2);
        builder.Property(o => o.TaxTotal).HasPrecision(18, 2);
        builder.Property(o => o.GrandTotal).HasPrecision(18, 2);
        builder.Property(o => o.PaymentAmount).HasPrecision(18, 2);
        builder.Property(o => o.PaymentMethod).HasMaxLength(200);
        builder.Property(o => o.CardLast4).HasMaxLength(4);
        builder.Property(o => o.ChargeIdentifier).HasMaxLength(200);
        builder.Property(o => o.ShipTo).HasMaxLength(200);
        builder.Property(o => o.ShippingAddress).HasMaxLength(1000);
        builder.Property(o => o.CostCenter).HasMaxLength(200);
        builder.Property(o => o.PurchaseOrderNumber).HasMaxLength(200);
        builder.Property(o => o.MatchNotes).HasMaxLength(1000);
        builder.Property(o => o.CategoryPath).HasMaxLength(1000);

        // The foreign key points at the order's Id key, not at its OrderId text, so an item's
        // OrderId column holds the order row's Id value.
        builder.HasMany(o => o.Items)
            .WithOne()
            .HasForeignKey(i => i.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(o => o.Items).UsePropertyAccessMode(PropertyAccessMode.Field);

        // Only OrderSignature must be unique. OrderId is indexed without that rule, so several
        // rows can share one Amazon order id as long as their signatures differ;
        // MatchedTransactionId is indexed the same way.
        builder.HasIndex(o => o.OrderSignature).IsUnique();
        builder.HasIndex(o => o.OrderId);
        builder.HasIndex(o => o.MatchedTransactionId);
    }
}
