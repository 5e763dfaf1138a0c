/*
 * Stores bill payments with ids the application assigns, notes capped at 2000 characters, the
 * amount as an Amount and AmountCurrency column pair, and an index on the owning reminder.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BillPayment to the BillPayments table.
/// </summary>
public class BillPaymentConfiguration : IEntityTypeConfiguration<BillPayment>
{
    public void Configure(EntityTypeBuilder<BillPayment> builder)
    {
        builder.ToTable("BillPayments");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.Notes).HasMaxLength(2000);
        builder.HasMoney(p => p.Amount, "Amount");

        // Supports loading one reminder's payments by foreign key.
        builder.HasIndex(p => p.BillReminderId);
    }
}
