/*
 * Maps Amazon charges and ties each to its order links: the AmazonChargeOrder rows point back
 * through ChargeId and the Charge navigation, and are deleted along with their charge.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonCharge to the AmazonCharges table; its order links are a join table deleted with it.
/// </summary>
public class AmazonChargeConfiguration : IEntityTypeConfiguration<AmazonCharge>
{
    public void Configure(EntityTypeBuilder<AmazonCharge> builder)
    {
        builder.ToTable("AmazonCharges");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(c => c.ChargeIdentifier).IsRequired().HasMaxLength(200);
        builder.Property(c => c.ChargeAmount).HasPrecision(18, 2);
        builder.Property(c => c.CardLast4).HasMaxLength(4);
        builder.Property(c => c.PaymentMethod).HasMaxLength(200);
        builder.Property(c => c.TransactionType).IsRequired().HasMaxLength(50);
        builder.Property(c => c.Currency).HasMaxLength(3);

        builder.HasMany(c => c.ChargeOrders)
            .WithOne(co => co.Charge)
            .HasForeignKey(co => co.ChargeId)
            .OnDelete(DeleteBehavior.Cascade);
        // Field access makes EF fill and read the collection's backing field instead of going
        // through the ChargeOrders property.
        builder.Navigation(c => c.ChargeOrders).UsePropertyAccessMode(PropertyAccessMode.Field);

        // These indexes are not unique, so one charge identifier or one matched transaction may
        // appear on several charges.
        builder.HasIndex(c => c.ChargeIdentifier);
        builder.HasIndex(c => c.MatchedTransactionId);
    }
}
