namespace RenlaRa.Application.Invoices.DTOs;

public record RecordInvoicePaymentRequest
{
    public Guid   InvoiceId     { get; init; }
    public decimal Amount       { get; init; }
    public DateTime PaymentDate { get; init; }
    public RenlaRa.Domain.Billing.PaymentMethod Method { get; init; }
    public string? ReferenceNumber { get; init; }

    /// <summary>If true, automatically create a linked income transaction.</summary>
    public bool CreateTransaction { get; init; }
    /// <summary>
    /// Deposit account and category sit beside CreateTransaction and are given as nullable, so
    /// nothing in this shape ties them to that flag.
    /// </summary>
    public Guid? DepositAccountId { get; init; }
    public Guid? CategoryId       { get; init; }

    /// <summary>Link to an existing transaction instead of creating a new one.</summary>
    public Guid?   LinkedTransactionId { get; init; }
    public string? Notes              { get; init; }
}
