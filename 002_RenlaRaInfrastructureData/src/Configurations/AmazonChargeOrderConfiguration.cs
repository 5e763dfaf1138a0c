using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonChargeOrder, the join between charges and orders, keyed by both ids.
/// </summary>
public class AmazonChargeOrderConfiguration : IEntityTypeConfiguration<AmazonChargeOrder>
{
    public void Configure(EntityTypeBuilder<AmazonChargeOrder> builder)
    {
        builder.ToTable("AmazonChargeOrders");

        builder.HasKey(co => new { co.ChargeId, co.OrderId });

        builder.HasOne(co => co.Order)
            .WithMany()
            .HasForeignKey(co => co.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
