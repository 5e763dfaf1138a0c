/*
 * Maps each Amazon capture to a row keyed by an assigned Id, with text limits on its fields and a
 * two-decimal charged amount. A unique signature index lets the database turn away a repeat of the
 * same capture.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AmazonCapture to the AmazonCaptures table; a capture signature is stored once.
/// </summary>
public class AmazonCaptureConfiguration : IEntityTypeConfiguration<AmazonCapture>
{
    public void Configure(EntityTypeBuilder<AmazonCapture> builder)
    {
        builder.ToTable("AmazonCaptures");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(c => c.CaptureSignature).IsRequired().HasMaxLength(200);
        builder.Property(c => c.OrderId).IsRequired().HasMaxLength(50);
        builder.Property(c => c.ShipmentId).HasMaxLength(100);
        builder.Property(c => c.AmountCharged).HasPrecision(18, 2);
        builder.Property(c => c.CardLast4).HasMaxLength(4);
        builder.Property(c => c.HtmlContentHash).IsRequired().HasMaxLength(64);
        builder.Property(c => c.MatchNotes).HasMaxLength(1000);

        // Saving a second row with an existing CaptureSignature fails. OrderId is indexed without
        // that rule, so many captures may name one order.
        builder.HasIndex(c => c.CaptureSignature).IsUnique();
        builder.HasIndex(c => c.OrderId);
    }
}
