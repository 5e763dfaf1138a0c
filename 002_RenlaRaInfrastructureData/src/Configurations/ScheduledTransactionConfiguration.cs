/*
 * Stores scheduled transactions with ids the application assigns, a required payee, a bounded
 * memo, and the amount as Amount and AmountCurrency columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps ScheduledTransaction to the ScheduledTransactions table.
/// </summary>
public class ScheduledTransactionConfiguration : IEntityTypeConfiguration<ScheduledTransaction>
{
    public void Configure(EntityTypeBuilder<ScheduledTransaction> builder)
    {
        builder.ToTable("ScheduledTransactions");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.Payee).IsRequired().HasMaxLength(500);
        builder.Property(s => s.Memo).HasMaxLength(2000);
        builder.HasMoney(s => s.Amount, "Amount");

        builder.HasIndex(s => s.AccountId);
        // The account and next-due-date indexes support lookups by account and finding the items
        // coming due.
        builder.HasIndex(s => s.NextDueDate);
    }
}
