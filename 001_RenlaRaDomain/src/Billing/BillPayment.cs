/*
 * Records one payment against a bill reminder: its due and paid dates, amount and method, an
 * optional transaction link and notes. Create is the factory; it runs the private constructor's
 * checks, gives the payment a new id, then sets the optional link and notes. After creation, only
 * the link and notes can change. Lateness is computed from the two dates.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Billing;

/// <summary>
/// Represents a payment made towards a bill (partial or full)
/// </summary>
public class BillPayment : Entity<BillPaymentId>
{
    // Bill reminder reference
    public BillReminderId BillReminderId { get; private set; } = null!;
    
    // Payment details
    public DateOnly DueDate { get; private set; }  // Originally due date
    public DateOnly PaidDate { get; private set; } // When it was actually paid
    public Money Amount { get; private set; } = null!;
    
    // Payment method
    public PaymentMethod Method { get; private set; }
    
    // Linked transaction (if created)
    public TransactionId? LinkedTransactionId { get; private set; }
    
    // Notes
    public string? Notes { get; private set; }
    
    // Computed
    public bool IsOnTime => PaidDate <= DueDate;
    /// <summary>
    /// Lateness is a day count. For example, due day number 100 and paid 103 gives 3. Paying on or
    /// before the due date gives 0, never a negative number.
    /// </summary>
    public int DaysLate => IsOnTime ? 0 : (PaidDate.DayNumber - DueDate.DayNumber);
    
    // EF Core constructor
    private BillPayment() : base() { }
    
    private BillPayment(
        BillPaymentId id,
        BillReminderId billReminderId,
        DateOnly dueDate,
        DateOnly paidDate,
        Money amount,
        PaymentMethod method
    ) : base(id)
    {
        // All guards run before any field is set, so a failed check throws without building a
        // payment.
        Guard.NotNull(billReminderId, nameof(billReminderId));
        Guard.Require(!billReminderId.IsEmpty, "Bill reminder ID cannot be empty.");
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(!amount.IsZero, "Payment amount cannot be zero.");
        
        BillReminderId = billReminderId;
        DueDate = dueDate;
        PaidDate = paidDate;
        Amount = amount;
        Method = method;
    }
    
    public static BillPayment Create(
        BillReminderId billReminderId,
        DateOnly dueDate,
        DateOnly paidDate,
        Money amount,
        PaymentMethod method,
        TransactionId? linkedTransactionId = null,
        string? notes = null)
    {
        var payment = new BillPayment(
            BillPaymentId.New(),
            billReminderId,
            dueDate,
            paidDate,
            amount,
            method);
        
        // A null link or null notes leaves the property unset.
        if (linkedTransactionId is not null)
            payment.LinkedTransactionId = linkedTransactionId;
        
        if (notes is not null)
            payment.Notes = notes;
        
        return payment;
    }
    
    public void LinkToTransaction(TransactionId transactionId)
    {
        Guard.NotNull(transactionId, nameof(transactionId));
        // A non-empty id replaces any existing link; UnlinkTransaction clears it.
        Guard.Require(!transactionId.IsEmpty, "Transaction ID cannot be empty.");
        LinkedTransactionId = transactionId;
    }
    
    public void UnlinkTransaction()
    {
        LinkedTransactionId = null;
    }
    
    public void UpdateNotes(string? notes)
    {
        // Passing null clears the notes.
        Notes = notes;
    }
}
