using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Data transfer object representing a recurring invoice template for API responses.
/// </summary>
/// <remarks>
/// A recurring invoice template defines an invoice that will be automatically
/// generated on a schedule. This includes:
/// - Schedule settings (frequency, start date, end date)
/// - Template line items with products and quantities
/// - Tax and terms settings
/// - Auto-send configuration
/// </remarks>
public record RecurringInvoiceDto
{
    /// <summary>
    /// Gets the unique identifier for this recurring invoice.
    /// </summary>
    required public Guid Id { get; init; }

    /// <summary>
    /// Gets the unique identifier of the customer for this recurring invoice.
    /// </summary>
    required public Guid CustomerId { get; init; }

    /// <summary>
    /// Gets the name of the customer.
    /// </summary>
    required public string CustomerName { get; init; }

    /// <summary>
    /// Gets the email address of the customer.
    /// </summary>
    required public string CustomerEmail { get; init; }

    /// <summary>
    /// Gets the name of this recurring invoice template.
    /// </summary>
    required public string Name { get; init; }

    /// <summary>
    /// Gets the notes to include on generated invoices.
    /// </summary>
    required public string Notes { get; init; }

    /// <summary>
    /// Gets the terms and conditions for generated invoices.
    /// </summary>
    required public string Terms { get; init; }

    /// <summary>
    /// Gets the tax rate percentage (e.g., 8.25 for 8.25%).
    /// </summary>
    required public decimal? TaxRate { get; init; }

    /// <summary>
    /// Gets a value indicating whether tax should be applied to generated invoices.
    /// </summary>
    required public bool ApplyTax { get; init; }

    /// <summary>
    /// Gets the number of days after invoice date before due date on generated invoices.
    /// </summary>
    required public int PaymentTermsDays { get; init; }

    /// <summary>
    /// Gets the frequency of recurrence.
    /// </summary>
    required public ScheduleFrequency Frequency { get; init; }

    /// <summary>
    /// Gets the display name of the frequency (e.g., "Monthly").
    /// </summary>
    required public string FrequencyDisplayName { get; init; }

    /// <summary>
    /// Gets the interval between generations (e.g., every 2 weeks).
    /// </summary>
    required public int Interval { get; init; }

    /// <summary>
    /// Gets the date when the recurring invoice starts.
    /// </summary>
    required public DateOnly StartDate { get; init; }

    /// <summary>
    /// Gets the date when the recurrence ends (null for no end date).
    /// </summary>
    required public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Gets the maximum number of generations (null for unlimited).
    /// </summary>
    required public int? EndAfterOccurrences { get; init; }

    /// <summary>
    /// Gets the day of month for monthly recurrence.
    /// </summary>
    required public int? DayOfMonth { get; init; }

    /// <summary>
    /// Gets the day of week for weekly recurrence.
    /// </summary>
    required public DayOfWeek? DayOfWeek { get; init; }

    /// <summary>
    /// Gets the week number within month for relative date recurrence.
    /// </summary>
    required public int? WeekOrdinal { get; init; }

    /// <summary>
    /// Gets the status of this recurring invoice.
    /// </summary>
    required public RecurringInvoiceStatus Status { get; init; }

    /// <summary>
    /// Gets the display name of the status.
    /// </summary>
    required public string StatusDisplayName { get; init; }

    /// <summary>
    /// Gets the color associated with the status (for UI).
    /// </summary>
    required public string StatusColor { get; init; }

    /// <summary>
    /// Gets the next date when an invoice will be generated.
    /// </summary>
    required public DateOnly NextGenerationDate { get; init; }

    /// <summary>
    /// Gets the date when the last invoice was generated.
    /// </summary>
    required public DateOnly? LastGeneratedDate { get; init; }

    /// <summary>
    /// Gets a value indicating whether generated invoices should be automatically sent.
    /// </summary>
    required public bool AutoSend { get; init; }

    /// <summary>
    /// Gets how generated invoices are sent.
    /// </summary>
    required public InvoiceSendMode SendMode { get; init; }

    /// <summary>
    /// Gets the offset days for send.
    /// </summary>
    required public int SendOffsetDays { get; init; }

    /// <summary>
    /// Gets the CC email addresses for sending.
    /// </summary>
    required public string CcEmail { get; init; }

    /// <summary>
    /// Gets the BCC email addresses for sending.
    /// </summary>
    required public string BccEmail { get; init; }

    /// <summary>
    /// Gets the number of days before due date to send reminder.
    /// </summary>
    required public int DaysBeforeDue { get; init; }

    /// <summary>
    /// Gets the count of invoices generated from this template.
    /// </summary>
    required public int GeneratedCount { get; init; }

    /// <summary>
    /// Gets the date when the recurring invoice was paused (null if not paused).
    /// </summary>
    required public DateTime? PausedDate { get; init; }

    /// <summary>
    /// Gets the template line items.
    /// </summary>
    required public IReadOnlyList<RecurringInvoiceLineItemDto> TemplateLineItems { get; init; }

    /// <summary>
    /// Gets the subtotal of all line items.
    /// </summary>
    required public decimal Subtotal { get; init; }

    /// <summary>
    /// Gets the amount subject to tax.
    /// </summary>
    required public decimal TaxableSubtotal { get; init; }

    /// <summary>
    /// Gets the tax amount.
    /// </summary>
    required public decimal TaxAmount { get; init; }

    /// <summary>
    /// Gets the total amount including tax.
    /// </summary>
    required public decimal Total { get; init; }

    /// <summary>
    /// Gets the number of line items in this recurring invoice template.
    /// </summary>
    required public int LineItemCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether this recurring invoice is currently active.
    /// </summary>
    required public bool IsActive { get; init; }

    /// <summary>
    /// Gets a value indicating whether this recurring invoice is currently paused.
    /// </summary>
    required public bool IsPaused { get; init; }

    /// <summary>
    /// Gets a value indicating whether the recurring invoice has ended.
    /// </summary>
    required public bool HasEnded { get; init; }

    /// <summary>
    /// Gets a value indicating whether the recurring invoice can be edited.
    /// </summary>
    required public bool CanEdit { get; init; }

    /// <summary>
    /// Gets the remaining occurrences (null for unlimited).
    /// </summary>
    required public int? RemainingOccurrences { get; init; }

    /// <summary>
    /// Gets a value indicating whether the recurring invoice has either an end date or occurrence limit.
    /// </summary>
    required public bool HasEndCondition { get; init; }

    /// <summary>
    /// Gets the number of days until the next generation.
    /// </summary>
    required public int DaysUntilNextGeneration { get; init; }

    /// <summary>
    /// Gets a value indicating whether this recurring invoice is due for generation.
    /// </summary>
    required public bool IsDueForGeneration { get; init; }

    /// <summary>
    /// Gets the identifiers of the generated invoices.
    /// </summary>
    required public IReadOnlyList<Guid> GeneratedInvoiceIds { get; init; }

    /// <summary>
    /// Gets the timestamp when the recurring invoice was created.
    /// </summary>
    required public DateTime CreatedAt { get; init; }

    /// <summary>
    /// Gets the timestamp when the recurring invoice was last modified.
    /// </summary>
    required public DateTime ModifiedAt { get; init; }

    /// <summary>
    /// Every property is marked required, so any object initializer calling this constructor must
    /// still set each one. The values assigned here only survive when the compile-time required
    /// check is skipped, such as creation through reflection; otherwise the initializer overwrites
    /// them.
    /// </summary>
    public RecurringInvoiceDto()
    {
        // An empty string rather than null lets display code use the customer name directly even
        // when the required check was skipped.
        CustomerName = string.Empty;
        Name = string.Empty;
        FrequencyDisplayName = string.Empty;
        StatusDisplayName = string.Empty;
        StatusColor = string.Empty;
        // Array.Empty returns one shared, allocation-free empty array per element type. An
        // instance built without line items therefore reports an empty list instead of null, so
        // enumerating it or reading Count does not throw.
        TemplateLineItems = Array.Empty<RecurringInvoiceLineItemDto>();
        // Also a shared empty array, so an unset generation history enumerates as zero identifiers
        // instead of failing on null.
        GeneratedInvoiceIds = Array.Empty<Guid>();
    }
}
