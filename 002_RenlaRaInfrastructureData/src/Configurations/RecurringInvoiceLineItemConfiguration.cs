/*
 * Maps each RecurringInvoiceLineItem to the RecurringInvoiceLineItems table as the dependent side
 * of the cascade relationship declared in RecurringInvoiceConfiguration. Typed ids go through
 * converters, and Rate is flattened to a single decimal column. Installment settings live in
 * shadow columns, and derived members are excluded.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class RecurringInvoiceLineItemConfiguration : IEntityTypeConfiguration<RecurringInvoiceLineItem>
{
    public void Configure(EntityTypeBuilder<RecurringInvoiceLineItem> builder)
    {
        builder.ToTable("RecurringInvoiceLineItems");

        builder.HasKey(li => li.Id);

        builder.Property(li => li.Id)
            .HasConversion<RecurringInvoiceLineItemIdConverter>()
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // This is the foreign key used by the parent's HasMany mapping; because it is required, a
        // line cannot be stored without its recurring invoice.
        builder.Property(li => li.RecurringInvoiceId)
            .HasConversion<RecurringInvoiceIdConverter>()
            .IsRequired();

        builder.Property(li => li.ServiceId)
            .HasConversion<ServiceIdConverter>();

        builder.Property(li => li.CategoryId)
            .HasConversion<CategoryIdConverter>();

        builder.Property(li => li.LineNumber)
            .IsRequired();

        builder.Property(li => li.Description)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(li => li.Details)
            .HasMaxLength(2000);

        // Scale 4 keeps up to four decimals, for example 1.2500 hours, with up to 14 digits before
        // the point.
        builder.Property(li => li.Quantity)
            .IsRequired()
            .HasPrecision(18, 4);

        builder.Property(li => li.UnitLabel)
            .HasMaxLength(50);

        // Only Money.Amount reaches the Rate column, kept to two decimal places; every read
        // rebuilds the value with Money.USD, so a loaded Rate is always USD whatever currency it
        // held when saved.
        builder.Property(li => li.Rate)
            .HasConversion(
                m => m.Amount,
                a => Money.USD(a))
            .HasPrecision(18, 2)
            .HasColumnName("Rate");

        builder.Property(li => li.IsTaxable)
            .IsRequired()
            .HasDefaultValue(true);

        // Installment configuration (shadow properties)
        builder.Property<Guid?>("InstallmentRunId");
        // These shadow properties, with the one declared just above, are columns with no CLR
        // property on the entity; their values are reached through the change tracker, for example
        // Entry(item).Property("InstallmentTotal").CurrentValue, and their nullable types make
        // each column optional.
        builder.Property<decimal?>("InstallmentTotal").HasPrecision(18, 2);
        builder.Property<int?>("InstallmentCount");
        builder.Property<bool?>("InstallmentAppendCounter");

        builder.Property(li => li.InstallmentWarningDismissed)
            .IsRequired()
            .HasDefaultValue(false);

        builder.Property(li => li.CreatedAt)
            .IsRequired();

        builder.Property(li => li.ModifiedAt)
            .IsRequired();

        builder.Ignore(li => li.DomainEvents);
        // Installment is ignored along with the other derived members, so installment settings
        // reach the database only through the shadow columns above.
        builder.Ignore(li => li.Amount);
        builder.Ignore(li => li.FormattedQuantity);
        builder.Ignore(li => li.IsFromService);
        builder.Ignore(li => li.Installment);
        builder.Ignore(li => li.IsInstallment);

        builder.HasIndex(li => li.RecurringInvoiceId);
        builder.HasIndex(li => li.ServiceId);
        // This composite index is not unique, so the database does not stop two lines of one
        // recurring invoice from sharing a LineNumber; it serves reading a template's lines by
        // invoice and line order.
        builder.HasIndex(li => new { li.RecurringInvoiceId, li.LineNumber });
    }
}
