/*
 * Maps the RecurringInvoice aggregate to the RecurringInvoices table for Entity Framework Core.
 * Typed ids go through value converters and enums are stored as ints. String and decimal columns
 * get size limits, and derived or in-memory members are left out of the model. Template lines hang
 * off the invoice through a cascade relationship whose foreign key, RecurringInvoiceId, is mapped
 * on the dependent side in RecurringInvoiceLineItemConfiguration. Version is a concurrency token,
 * so EF Core puts its original value in the WHERE clause of updates and deletes and throws
 * DbUpdateConcurrencyException when no row matches.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class RecurringInvoiceConfiguration : IEntityTypeConfiguration<RecurringInvoice>
{
    public void Configure(EntityTypeBuilder<RecurringInvoice> builder)
    {
        builder.ToTable("RecurringInvoices");

        builder.HasKey(ri => ri.Id);

        // ValueGeneratedNever means EF Core never asks the database for an Id, so every new
        // RecurringInvoice must already carry its Id when it is added; the converter turns the
        // typed id into the stored column value.
        builder.Property(ri => ri.Id)
            .HasConversion<RecurringInvoiceIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // ========================================
        // Template Definition
        // ========================================

        builder.Property(ri => ri.CustomerId)
            .HasConversion<CustomerIdConverter>()
            .IsRequired();

        builder.Property(ri => ri.Name)
            .IsRequired()
            .HasMaxLength(200);

        builder.Property(ri => ri.Notes)
            .HasMaxLength(2000);

        builder.Property(ri => ri.Terms)
            .HasMaxLength(2000);

        // Precision 5 and scale 2 allow rates up to 999.99 with two decimals, so 8.25 fits but a
        // third decimal such as 8.375 is not kept as written.
        builder.Property(ri => ri.TaxRate)
            .HasPrecision(5, 2);

        builder.Property(ri => ri.ApplyTax)
            .IsRequired()
            .HasDefaultValue(false);

        // ValueGeneratedNever overrides the store-generated flag that HasDefaultValue would
        // otherwise set, so EF Core always writes the entity's own value: a template with 0 days
        // is saved as 0 rather than replaced by 30, and 30 only fills rows inserted without this
        // column.
        builder.Property(ri => ri.PaymentTermsDays)
            .IsRequired()
            .HasDefaultValue(30)
            .ValueGeneratedNever();

        // ========================================
        // Schedule Configuration
        // ========================================

        builder.Property(ri => ri.Frequency)
            .IsRequired()
            .HasConversion<int>();

        // Without ValueGeneratedNever, an Interval equal to the int default 0 is left out of the
        // insert and the database default of 1 is stored instead.
        builder.Property(ri => ri.Interval)
            .IsRequired()
            .HasDefaultValue(1);

        builder.Property(ri => ri.StartDate)
            .IsRequired();

        // EndDate, EndAfterOccurrences and the pattern fields below have no IsRequired, so whether
        // their columns accept nulls follows from their CLR types.
        builder.Property(ri => ri.EndDate);

        builder.Property(ri => ri.EndAfterOccurrences);

        // Monthly pattern
        builder.Property(ri => ri.DayOfMonth);

        // Weekly/BiWeekly pattern
        builder.Property(ri => ri.DayOfWeek)
            .HasConversion<int?>();

        // Relative monthly pattern
        builder.Property(ri => ri.WeekOrdinal);

        // ========================================
        // State
        // ========================================

        builder.Property(ri => ri.Status)
            .IsRequired()
            .HasConversion<int>()
            .HasDefaultValue(RenlaRa.Domain.Invoicing.RecurringInvoiceStatus.Active);

        builder.Property(ri => ri.NextGenerationDate)
            .IsRequired();

        builder.Property(ri => ri.LastGeneratedDate);

        // ========================================
        // Auto-Send Configuration
        // ========================================

        // Ignore computed property
        builder.Ignore(ri => ri.AutoSend);

        // SendMode is stored as its int value, and Manual is the column default for rows inserted
        // without it.
        builder.Property(ri => ri.SendMode)
            .IsRequired()
            .HasConversion<int>()
            .HasDefaultValue(RenlaRa.Domain.Invoicing.InvoiceSendMode.Manual);

        builder.Property(ri => ri.SendOffsetDays)
            .IsRequired()
            .HasDefaultValue(0);

        // Each copy field is one text column of at most 1000 characters, the same limit
        // ScheduledInvoiceSend uses for its copy fields.
        builder.Property(ri => ri.CcEmail)
            .HasMaxLength(1000);

        builder.Property(ri => ri.BccEmail)
            .HasMaxLength(1000);

        // ========================================
        // End by Date Settings
        // ========================================

        builder.Property(ri => ri.DaysBeforeDue)
            .IsRequired()
            .HasDefaultValue(0);

        // ========================================
        // Generation Tracking
        // ========================================

        builder.Property(ri => ri.GeneratedCount)
            .IsRequired()
            .HasDefaultValue(0);

        builder.Property(ri => ri.PausedDate);

        // ========================================
        // Template Line Items
        // ========================================

        builder.HasMany(ri => ri.TemplateLineItems)
            .WithOne()
            .HasForeignKey(li => li.RecurringInvoiceId)
            .OnDelete(DeleteBehavior.Cascade);

        // ========================================
        // Audit Fields
        // ========================================

        builder.Property(ri => ri.CreatedAt)
            .IsRequired();

        builder.Property(ri => ri.ModifiedAt)
            .IsRequired();

        // ========================================
        // Concurrency & Versioning
        // ========================================

        builder.Property(ri => ri.Version)
            .IsRequired()
            .IsConcurrencyToken();

        // ========================================
        // Ignore Computed/Non-Persisted Properties
        // ========================================

        builder.Ignore(ri => ri.DomainEvents);
        // None of these members gets a column, so their values live only in memory; LINQ queries
        // that EF Core must translate to SQL cannot filter or sort on them.
        builder.Ignore(ri => ri.Subtotal);
        builder.Ignore(ri => ri.TaxableSubtotal);
        builder.Ignore(ri => ri.TaxAmount);
        builder.Ignore(ri => ri.Total);
        builder.Ignore(ri => ri.LineItemCount);
        builder.Ignore(ri => ri.IsActive);
        builder.Ignore(ri => ri.IsPaused);
        builder.Ignore(ri => ri.HasEnded);
        builder.Ignore(ri => ri.CanEdit);
        builder.Ignore(ri => ri.RemainingOccurrences);
        builder.Ignore(ri => ri.HasEndCondition);
        builder.Ignore(ri => ri.GeneratedInvoiceIds);

        // ========================================
        // Indexes
        // ========================================

        builder.HasIndex(ri => ri.CustomerId);
        builder.HasIndex(ri => ri.Status);
        builder.HasIndex(ri => ri.NextGenerationDate);
        // The composite index lets one index serve a filter on Status combined with a range or
        // ordering on NextGenerationDate; the single-column indexes cover lookups by either column
        // alone.
        builder.HasIndex(ri => new { ri.Status, ri.NextGenerationDate });
    }
}
