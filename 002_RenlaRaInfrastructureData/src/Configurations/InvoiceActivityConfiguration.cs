/*
 * Stores invoice activity records with ids the application assigns and bounded text. They link to
 * invoices by InvoiceId, with no navigation on either side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps InvoiceActivity to the InvoiceActivities table; activities go with their invoice.
/// </summary>
public class InvoiceActivityConfiguration : IEntityTypeConfiguration<InvoiceActivity>
{
    public void Configure(EntityTypeBuilder<InvoiceActivity> builder)
    {
        builder.ToTable("InvoiceActivities");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(a => a.Description).IsRequired().HasMaxLength(1000);
        builder.Property(a => a.Details).HasMaxLength(4000);

        // Deleting an invoice deletes its activity rows.
        builder.HasOne<Invoice>()
            .WithMany()
            .HasForeignKey(a => a.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);

        // The composite index supports reading one invoice's activity in time order.
        builder.HasIndex(a => new { a.InvoiceId, a.OccurredAt });
    }
}
