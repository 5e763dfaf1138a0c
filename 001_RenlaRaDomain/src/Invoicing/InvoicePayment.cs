namespace RenlaRa.Domain.Invoicing;

using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed ID for InvoicePayment entities.
/// </summary>
public readonly record struct InvoicePaymentId(Guid Value)
{
    public static InvoicePaymentId New() => new(Guid.NewGuid());
    public static InvoicePaymentId From(Guid value) => new(value);
    public static InvoicePaymentId Parse(string value) => new(Guid.Parse(value));
    /// <summary>
    /// Non-throwing counterpart to Parse; on failure result is default, whose Value is Guid.Empty.
    /// </summary>
    public static bool TryParse(string value, out InvoicePaymentId result)
    {
        if (Guid.TryParse(value, out var guid))
        {
            result = new InvoicePaymentId(guid);
            return true;
        }
        result = default;
        return false;
    }
    public static InvoicePaymentId Empty => new(Guid.Empty);
    public bool IsEmpty => Value == Guid.Empty;

    public override string ToString() => Value.ToString();
    public static implicit operator Guid(InvoicePaymentId id) => id.Value;
    public static explicit operator InvoicePaymentId(Guid value) => new(value);
}

/// <summary>
/// A payment recorded against an invoice for reconciliation tracking.
/// </summary>
public class InvoicePayment : Entity<InvoicePaymentId>
{
    /// <summary>
    /// The invoice this payment is for.
    /// </summary>
    public InvoiceId InvoiceId { get; private set; }

    /// <summary>
    /// Date the payment was received.
    /// </summary>
    public DateTime PaymentDate { get; private set; }

    /// <summary>
    /// Amount paid (in the invoice's currency).
    /// </summary>
    public Money Amount { get; private set; }

    /// <summary>
    /// Payment method used.
    /// </summary>
    public PaymentMethod Method { get; private set; }

    /// <summary>
    /// Reference number (check number, transaction ID, etc.).
    /// </summary>
    public string? ReferenceNumber { get; private set; }

    /// <summary>
    /// Optional linked transaction ID for reconciliation.
    /// </summary>
    public TransactionId? LinkedTransactionId { get; private set; }

    /// <summary>
    /// Optional linked split ID within a transaction for credit tracking.
    /// </summary>
    public SplitId? LinkedSplitId { get; private set; }

    /// <summary>
    /// Optional notes about the payment.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// When the payment was recorded.
    /// </summary>
    public DateTime RecordedAt { get; private set; }

    private InvoicePayment() { } // EF Core

    private InvoicePayment(
        InvoicePaymentId id,
        InvoiceId invoiceId,
        DateTime paymentDate,
        Money amount,
        PaymentMethod method) : base(id)
    {
        Guard.NotNull(invoiceId, nameof(invoiceId));
        // Rejects the empty-id sentinel as well as null, so a payment cannot be created before its
        // invoice has a real id.
        Guard.Require(!invoiceId.IsEmpty, "Invoice ID cannot be empty.");
        Guard.NotNull(amount, nameof(amount));
        // Zero payments are rejected; refunds or reversals cannot be modelled as negative payments
        // here.
        Guard.Require(amount.Amount > 0, "Payment amount must be positive.");
        // DateTime.Today is local server time while RecordedAt is UTC, so the 90-day window is
        // measured against the local date. Example: today June 1 allows up to August 30.
        Guard.Require(paymentDate.Date <= DateTime.Today.AddDays(90), "Payment date cannot be more than 90 days in the future.");

        InvoiceId = invoiceId;
        // Only the date part is kept, so any time of day passed in is discarded.
        PaymentDate = paymentDate.Date;
        Amount = amount;
        Method = method;
        RecordedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Records a new payment against an invoice.
    /// </summary>
    public static InvoicePayment Create(
        InvoiceId invoiceId,
        DateTime paymentDate,
        Money amount,
        PaymentMethod method,
        string? referenceNumber = null,
        TransactionId? linkedTransactionId = null,
        SplitId? linkedSplitId = null,
        string? notes = null)
    {
        // Links and text fields are assigned after the guards; linked ids passed here are not
        // checked for emptiness, unlike LinkToTransaction and LinkToSplit.
        return new InvoicePayment(InvoicePaymentId.New(), invoiceId, paymentDate, amount, method)
        {
            ReferenceNumber = referenceNumber?.Trim(),
            LinkedTransactionId = linkedTransactionId,
            LinkedSplitId = linkedSplitId,
            Notes = notes?.Trim()
        };
    }

    /// <summary>
    /// Links this payment to a ledger transaction for reconciliation.
    /// </summary>
    public void LinkToTransaction(TransactionId transactionId)
    {
        Guard.NotNull(transactionId, nameof(transactionId));
        Guard.Require(!transactionId.IsEmpty, "Transaction ID cannot be empty.");
        LinkedTransactionId = transactionId;
    }

    /// <summary>
    /// Removes the link to a ledger transaction.
    /// </summary>
    public void UnlinkTransaction()
    {
        LinkedTransactionId = null;
    }

    /// <summary>
    /// Links this payment to a specific split for credit tracking.
    /// </summary>
    public void LinkToSplit(SplitId splitId)
    {
        Guard.NotNull(splitId, nameof(splitId));
        Guard.Require(!splitId.IsEmpty, "Split ID cannot be empty.");
        LinkedSplitId = splitId;
    }

    /// <summary>
    /// Removes the link to a specific split.
    /// </summary>
    public void UnlinkSplit()
    {
        LinkedSplitId = null;
    }

    /// <summary>
    /// Updates the payment notes.
    /// </summary>
    public void UpdateNotes(string? notes)
    {
        Notes = notes?.Trim();
    }

    /// <summary>
    /// Updates the reference number.
    /// </summary>
    public void UpdateReferenceNumber(string? referenceNumber)
    {
        ReferenceNumber = referenceNumber?.Trim();
    }

    /// <summary>
    /// Updates the payment details (amount, date, method, reference, notes).
    /// </summary>
    public void Update(Money amount, DateTime paymentDate, PaymentMethod method, string? referenceNumber, string? notes)
    {
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(amount.Amount > 0, "Payment amount must be positive.");
        Guard.Require(paymentDate.Date <= DateTime.Today.AddDays(90), "Payment date cannot be more than 90 days in the future.");
        
        Amount = amount;
        PaymentDate = paymentDate.Date;
        Method = method;
        // Passing null clears the reference and notes rather than keeping the old values.
        ReferenceNumber = referenceNumber?.Trim();
        Notes = notes?.Trim();
    }
}
