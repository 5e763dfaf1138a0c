/*
 * Plain records that carry invoice data out of the application layer: the full invoice with lines
 * and payments, list rows, activity entries, transaction links, outstanding and aging rows, and
 * statement rows. None of them compute anything, so every total, status label and permission flag
 * is whatever the code that builds them sets. Strings start as string.Empty and lists as empty
 * lists, so an unset one reads as empty rather than null.
 */
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.DTOs;

/// <summary>
/// Full invoice details, with line items and payments.
/// </summary>
public record InvoiceDto
{
    public Guid Id { get; init; }
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public string? CustomerEmail { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    public DateTime DueDate { get; init; }
    /// <summary>
    /// Status is the enum, while StatusDisplayName and StatusColor are separate strings set by the
    /// builder, so the record itself doesn't keep the three in step.
    /// </summary>
    public InvoiceStatus Status { get; init; }
    public string StatusDisplayName { get; init; } = string.Empty;
    public string StatusColor { get; init; } = string.Empty;
    public string? Notes { get; init; }
    public string? Terms { get; init; }
    /// <summary>
    /// TaxRate is nullable and ApplyTax is a separate flag; the record holds both as given and
    /// doesn't combine them into TaxAmount.
    /// </summary>
    public decimal? TaxRate { get; init; }
    public bool ApplyTax { get; init; }
    public DateTime? SentDate { get; init; }
    public DateTime? PaidDate { get; init; }
    public string? CustomerReference { get; init; }
    public IReadOnlyList<InvoiceLineItemDto> LineItems { get; init; } = [];
    /// <summary>
    /// Subtotal through AmountDue are stored values, not derived here: a 100.00 total with 40.00
    /// paid shows 60.00 due only if the builder sets AmountDue to 60.00.
    /// </summary>
    public decimal Subtotal { get; init; }
    public decimal TaxableSubtotal { get; init; }
    public decimal TaxAmount { get; init; }
    public decimal Total { get; init; }
    public decimal AmountPaid { get; init; }
    public decimal AmountDue { get; init; }
    public bool IsOverdue { get; init; }
    public int DaysUntilDue { get; init; }
    /// <summary>
    /// The Can flags are prepared answers set by the builder, so changing what an invoice allows
    /// means changing the code that fills them, not these properties.
    /// </summary>
    public bool CanEdit { get; init; }
    public bool CanSend { get; init; }
    public bool CanMarkSent { get; init; }
    public bool CanEditSentDate { get; init; }
    public bool CanAcceptPayment { get; init; }
    public bool CanVoid { get; init; }
    public string? VoidReason { get; init; }
    public DateTime? VoidedDate { get; init; }
    public IReadOnlyList<InvoicePaymentDto> Payments { get; init; } = [];
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}

/// <summary>
/// One line of an invoice.
/// </summary>
public record InvoiceLineItemDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// LineNumber is an int separate from Id, and the record doesn't check that line numbers are
    /// unique or consecutive.
    /// </summary>
    public int LineNumber { get; init; }
    public Guid? ServiceId { get; init; }
    public string? ServiceName { get; init; }
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    /// <summary>
    /// Quantity, Rate and Amount are stored independently: a quantity of 2.5 at a rate of 40.00
    /// shows an Amount of 100.00 only if the builder sets it.
    /// </summary>
    public decimal Quantity { get; init; }
    public string? UnitLabel { get; init; }
    public decimal Rate { get; init; }
    public decimal Amount { get; init; }
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public bool IsTaxable { get; init; }
    public bool IsFromService { get; init; }
    public string FormattedQuantity { get; init; } = string.Empty;
}

/// <summary>
/// Invoice row for list views.
/// </summary>
public record InvoiceListItemDto
{
    public Guid Id { get; init; }
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public string InvoiceNumber { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    public DateTime DueDate { get; init; }
    public InvoiceStatus Status { get; init; }
    public string StatusDisplayName { get; init; } = string.Empty;
    public string StatusColor { get; init; } = string.Empty;
    public decimal Total { get; init; }
    public decimal AmountDue { get; init; }
    public decimal AmountPaid { get; init; }
    public bool IsOverdue { get; init; }
    public DateTime? SentDate { get; init; }
    public DateTime? PaidDate { get; init; }
    public DateTime ModifiedAt { get; init; }
    public bool HasAttachments { get; init; }
    public int AttachmentCount { get; init; }
    public string? CheckNumberSummary { get; init; }
}

/// <summary>
/// One entry of an invoice's activity history.
/// </summary>
public record InvoiceActivityDto
{
    public Guid Id { get; init; }
    public Guid InvoiceId { get; init; }
    public InvoiceActivityType ActivityType { get; init; }
    public string ActivityTypeName { get; init; } = string.Empty;
    public string Icon { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    public DateTime OccurredAt { get; init; }
}

/// <summary>
/// A transaction linked to an invoice through a recorded payment.
/// </summary>
public record TransactionInvoiceLinkDto
{
    public Guid TransactionId { get; init; }
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public Guid? LinkedSplitId { get; init; }
    public decimal Amount { get; init; }
    public string CustomerName { get; init; } = string.Empty;
}

/// <summary>
/// An invoice of a customer that can still take a payment.
/// </summary>
public record OutstandingInvoiceDto
{
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    /// <summary>
    /// DueDate is a DateOnly here, unlike the DateTime due dates of the other invoice records, so
    /// converting from those drops the time of day.
    /// </summary>
    public DateOnly DueDate { get; init; }
    public decimal Total { get; init; }
    public decimal AmountPaid { get; init; }
    /// <summary>
    /// BalanceDue is its own stored value, not Total minus AmountPaid worked out in the record.
    /// </summary>
    public decimal BalanceDue { get; init; }
}

/// <summary>
/// One unpaid invoice in the receivables aging report.
/// </summary>
public record ARAgingInvoiceDto
{
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    public DateTime DueDate { get; init; }
    public decimal Total { get; init; }
    public decimal AmountPaid { get; init; }
    public decimal AmountDue { get; init; }
    /// <summary>
    /// DaysPastDue and AgingBucket are both filled by the builder; the record doesn't derive the
    /// bucket string from the day count.
    /// </summary>
    public int DaysPastDue { get; init; }
    public string AgingBucket { get; init; } = string.Empty;
}

/// <summary>
/// One customer's receivables by aging bucket.
/// </summary>
public record ARAgingCustomerDto
{
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    /// <summary>
    /// Total and the five bucket amounts are separate stored values, and the record doesn't check
    /// that the buckets add up to Total.
    /// </summary>
    public decimal Total { get; init; }
    public decimal Current { get; init; }
    public decimal Days1To30 { get; init; }
    public decimal Days31To60 { get; init; }
    public decimal Days61To90 { get; init; }
    public decimal Over90Days { get; init; }
}

/// <summary>
/// One invoice of an invoice statement, with its payments.
/// </summary>
public record InvoiceStatementRowDto
{
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    public DateTime DueDate { get; init; }
    public InvoiceStatus Status { get; init; }
    public string StatusDisplayName { get; init; } = string.Empty;
    public decimal Total { get; init; }
    public decimal AmountPaid { get; init; }
    /// <summary>
    /// Balance is stored as given beside Total and AmountPaid, and Payments starts as an empty list
    /// for an invoice with no payments.
    /// </summary>
    public decimal Balance { get; init; }
    public IReadOnlyList<InvoicePaymentListItemDto> Payments { get; init; } = [];
}
