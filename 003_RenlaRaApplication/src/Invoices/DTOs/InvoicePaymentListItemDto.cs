namespace RenlaRa.Application.Invoices.DTOs;

/// <summary>
/// Read projection of an <c>InvoicePayment</c> joined with its parent invoice
/// and customer — used by the global Payments Received list.
/// Distinct from <see cref="InvoicePaymentDto"/>
/// which is what the per-invoice payment list uses; this one carries the
/// extra context (invoice number, customer name, deposit-account name) the
/// cross-invoice view needs to render usefully on its own.
/// </summary>
public record InvoicePaymentListItemDto
{
    public Guid   PaymentId     { get; init; }
    public Guid   InvoiceId     { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public Guid   CustomerId    { get; init; }
    public string CustomerName  { get; init; } = string.Empty;

    public DateTime PaymentDate  { get; init; }
    /// <summary>
    /// Nullable while PaymentDate is not, so a row can carry a payment date with no invoice date.
    /// </summary>
    public DateTime? InvoiceDate { get; init; }

    public decimal Amount { get; init; }

    public RenlaRa.Domain.Billing.PaymentMethod Method     { get; init; }
    public string                                  MethodDisplayName { get; init; } = string.Empty;

    public string? ReferenceNumber       { get; init; }
    public Guid?   LinkedTransactionId   { get; init; }
    /// <summary>
    /// Nullable, and carried as a name rather than an id, so the list row renders without a further
    /// lookup.
    /// </summary>
    public string? DepositAccountName    { get; init; }
    public string? Notes                 { get; init; }
    public DateTime RecordedAt           { get; init; }

    /// <summary>
    /// Kept as its own value beside AttachmentCount; nothing in this record keeps the two
    /// consistent, such as false when the count is zero.
    /// </summary>
    public bool HasAttachments { get; init; }

    public int AttachmentCount { get; init; }
}
