/*
 * Maps ScheduledInvoiceSend rows to the ScheduledInvoiceSends table; each row ties one invoice and
 * its recurring invoice to a recipient, a due date and a send status. Status and AttemptCount have
 * database defaults of Pending and 0. LastAttemptAt, LastError and SentAt record the outcome of
 * send attempts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class ScheduledInvoiceSendConfiguration : IEntityTypeConfiguration<ScheduledInvoiceSend>
{
    public void Configure(EntityTypeBuilder<ScheduledInvoiceSend> builder)
    {
        builder.ToTable("ScheduledInvoiceSends");

        builder.HasKey(s => s.Id);

        // The database never generates the key, so the application must assign the Id before the
        // row is added.
        builder.Property(s => s.Id)
            .HasConversion<ScheduledInvoiceSendIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // InvoiceId and RecurringInvoiceId are required, but this configuration sets up no
        // relationship for them, only indexes, so no cascade is configured from this side.
        builder.Property(s => s.InvoiceId)
            .HasConversion<InvoiceIdConverter>()
            .IsRequired();

        builder.Property(s => s.RecurringInvoiceId)
            .HasConversion<RecurringInvoiceIdConverter>()
            .IsRequired();

        // 320 characters is the usual maximum length of an email address: 64 for the local part, 1
        // for the @ and 255 for the domain.
        builder.Property(s => s.RecipientEmail)
            .IsRequired()
            .HasMaxLength(320);

        builder.Property(s => s.CcEmail)
            .HasMaxLength(1000);

        builder.Property(s => s.BccEmail)
            .HasMaxLength(1000);

        builder.Property(s => s.DueDate)
            .IsRequired();

        builder.Property(s => s.Status)
            .IsRequired()
            .HasConversion<int>()
            .HasDefaultValue(ScheduledInvoiceSendStatus.Pending);

        builder.Property(s => s.AttemptCount)
            .IsRequired()
            .HasDefaultValue(0);

        builder.Property(s => s.LastAttemptAt);

        builder.Property(s => s.LastError)
            .HasMaxLength(1000);

        builder.Property(s => s.SentAt);

        // The explicit names keep these index names fixed in migrations, whatever EF Core's naming
        // convention would produce; the (Status, DueDate) pair lets a query filter on a status and
        // range over DueDate within one index.
        builder.HasIndex(s => new { s.Status, s.DueDate })
            .HasDatabaseName("IX_ScheduledInvoiceSends_Status_DueDate");

        builder.HasIndex(s => s.InvoiceId)
            .HasDatabaseName("IX_ScheduledInvoiceSends_InvoiceId");

        builder.HasIndex(s => s.RecurringInvoiceId)
            .HasDatabaseName("IX_ScheduledInvoiceSends_RecurringInvoiceId");
    }
}
