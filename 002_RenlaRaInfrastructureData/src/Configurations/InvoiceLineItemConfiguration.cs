/*
 * Stores invoice line items with ids the application assigns, bounded text, a four-decimal
 * quantity, and the rate as a Rate and RateCurrency column pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps InvoiceLineItem to the InvoiceLineItems table.
/// </summary>
public class InvoiceLineItemConfiguration : IEntityTypeConfiguration<InvoiceLineItem>
{
    public void Configure(EntityTypeBuilder<InvoiceLineItem> builder)
    {
        builder.ToTable("InvoiceLineItems");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.Description).IsRequired().HasMaxLength(1000);
        builder.Property(l => l.Details).HasMaxLength(4000);
        builder.Property(l => l.UnitLabel).HasMaxLength(50);
        // Scale 4 allows fractional quantities such as 1.2500.
        builder.Property(l => l.Quantity).HasPrecision(18, 4);
        builder.HasMoney(l => l.Rate, "Rate");

        builder.HasIndex(l => l.InvoiceId);
        // Indexed so that the line items belonging to one installment run can be found.
        builder.HasIndex(l => l.InstallmentRunId);
    }
}
