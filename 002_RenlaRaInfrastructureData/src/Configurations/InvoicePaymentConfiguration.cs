/*
 * Stores invoice payments with ids the application assigns, a bounded reference number and notes,
 * and the amount as Amount and AmountCurrency columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps InvoicePayment to the InvoicePayments table.
/// </summary>
public class InvoicePaymentConfiguration : IEntityTypeConfiguration<InvoicePayment>
{
    public void Configure(EntityTypeBuilder<InvoicePayment> builder)
    {
        builder.ToTable("InvoicePayments");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.ReferenceNumber).HasMaxLength(100);
        builder.Property(p => p.Notes).HasMaxLength(2000);
        builder.HasMoney(p => p.Amount, "Amount");

        builder.HasIndex(p => p.InvoiceId);
        // The indexes on the linked transaction id and linked split id support finding the payment
        // matched to a given record.
        builder.HasIndex(p => p.LinkedTransactionId);
        builder.HasIndex(p => p.LinkedSplitId);
    }
}
