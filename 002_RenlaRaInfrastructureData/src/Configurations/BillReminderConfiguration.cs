/*
 * Stores bill reminders with ids the application assigns, a required payee, and the estimated
 * amount split into amount and currency columns. Reminders have a one-to-many link to payments by
 * BillReminderId, and deleting a reminder deletes its payments.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BillReminder to the BillReminders table; its payments are a child table deleted with it.
/// </summary>
public class BillReminderConfiguration : IEntityTypeConfiguration<BillReminder>
{
    public void Configure(EntityTypeBuilder<BillReminder> builder)
    {
        builder.ToTable("BillReminders");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(b => b.Payee).IsRequired().HasMaxLength(500);
        builder.Property(b => b.PaymentUrl).HasMaxLength(2000);
        builder.Property(b => b.Notes).HasMaxLength(4000);
        builder.HasMoney(b => b.EstimatedAmount, "EstimatedAmount");

        builder.HasMany(b => b.Payments)
            .WithOne()
            .HasForeignKey(p => p.BillReminderId)
            .OnDelete(DeleteBehavior.Cascade);
        // EF Core reads and writes the payments collection through its backing field, so the
        // domain does not need a public setter.
        builder.Navigation(b => b.Payments).UsePropertyAccessMode(PropertyAccessMode.Field);

        builder.HasIndex(b => b.NextDueDate);
    }
}
