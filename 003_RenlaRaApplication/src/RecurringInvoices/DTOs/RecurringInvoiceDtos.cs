/*
 * Defines the input records for creating a recurring invoice: a schedule, sending and payment
 * settings, tax options, and a list of line items. The record and each item carry defaults, so a
 * request that leaves fields out still has usable values.
 */
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.RecurringInvoices.DTOs;

public record CreateRecurringInvoiceRequest
{
    public Guid CustomerId { get; init; }
    public string Name { get; init; } = string.Empty;
    public ScheduleFrequency Frequency { get; init; } = ScheduleFrequency.Monthly;
    public int Interval { get; init; } = 1;
    /// <summary>
    /// The initializer runs for each new instance, so the default is the local machine's date when
    /// the request is built.
    /// </summary>
    public DateOnly StartDate { get; init; } = DateOnly.FromDateTime(DateTime.Today);
    public DateOnly? EndDate { get; init; }
    public int? EndAfterOccurrences { get; init; }
    public int? DayOfMonth { get; init; }
    public DayOfWeek? DayOfWeek { get; init; }
    public int? WeekOrdinal { get; init; }
    public bool AutoSend { get; init; } = false;
    public InvoiceSendMode SendMode { get; init; }
    public int SendOffsetDays { get; init; } = 0;
    public string? CcEmail { get; init; }
    public string? BccEmail { get; init; }
    public int DaysBeforeDue { get; init; } = 0;
    public int PaymentTermsDays { get; init; } = 30;
    public string? Notes { get; init; }
    public string? Terms { get; init; }
    public decimal? TaxRate { get; init; }
    public bool ApplyTax { get; init; }
    /// <summary>
    /// When the list is omitted, it reads as an empty array rather than null.
    /// </summary>
    public IReadOnlyList<CreateRecurringInvoiceLineItemRequest> LineItems { get; init; } = Array.Empty<CreateRecurringInvoiceLineItemRequest>();
}

public record CreateRecurringInvoiceLineItemRequest
{
    public Guid? ServiceId { get; init; }
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    public decimal Quantity { get; init; } = 1;
    public string? UnitLabel { get; init; }
    public decimal Rate { get; init; }
    public Guid? CategoryId { get; init; }
    public bool IsTaxable { get; init; } = true;

    public decimal? InstallmentTotal { get; init; }
    public int? InstallmentCount { get; init; }
    public bool InstallmentAppendCounter { get; init; } = true;

    /// <summary>
    /// Computed, not settable: true only when both fields are set. For example, a total of 1200
    /// with a null count gives false.
    /// </summary>
    public bool IsInstallment => InstallmentTotal.HasValue && InstallmentCount.HasValue;
}
