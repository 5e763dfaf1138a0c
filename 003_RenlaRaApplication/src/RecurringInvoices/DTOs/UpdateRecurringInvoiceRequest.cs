/*
 * Defines the input shapes for updating a recurring invoice and its line items, and only the line
 * item record computes anything.
 */
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.DTOs;

public record UpdateRecurringInvoiceRequest
{
    public string? Name { get; init; }

    public int? Interval { get; init; }
    public DateOnly? EndDate { get; init; }
    /// <summary>
    /// This is kept apart from EndDate because an omitted EndDate is also null, so the two inputs
    /// stay distinguishable.
    /// </summary>
    public bool ClearEndDate { get; init; }
    public int? EndAfterOccurrences { get; init; }
    /// <summary>
    /// This pairs with EndAfterOccurrences for the same null-versus-omitted reason.
    /// </summary>
    public bool ClearEndAfterOccurrences { get; init; }
    public int? DayOfMonth { get; init; }
    public DayOfWeek? DayOfWeek { get; init; }
    public int? WeekOrdinal { get; init; }
    public bool? AutoSend { get; init; }
    public InvoiceSendMode? SendMode { get; init; }
    public int? SendOffsetDays { get; init; }
    public string? CcEmail { get; init; }
    public string? BccEmail { get; init; }
    public int? DaysBeforeDue { get; init; }
    public int? PaymentTermsDays { get; init; }

    public string? Notes { get; init; }
    public string? Terms { get; init; }
    public decimal? TaxRate { get; init; }
    public bool? ApplyTax { get; init; }
}

public record UpdateRecurringInvoiceLineItemRequest
{
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    /// <summary>
    /// These defaults apply when an initializer leaves a field out: quantity 1, taxable, and
    /// counter appended.
    /// </summary>
    public decimal Quantity { get; init; } = 1m;
    public string? UnitLabel { get; init; }
    public decimal Rate { get; init; }
    public Guid? CategoryId { get; init; }
    public bool IsTaxable { get; init; } = true;
    public decimal? InstallmentTotal { get; init; }
    public int? InstallmentCount { get; init; }
    public bool InstallmentAppendCounter { get; init; } = true;

    /// <summary>
    /// This is true only when both installment values are set, so a total of 1200 with no count
    /// gives false.
    /// </summary>
    public bool IsInstallment =>
        InstallmentTotal.HasValue && InstallmentCount.HasValue;
}
