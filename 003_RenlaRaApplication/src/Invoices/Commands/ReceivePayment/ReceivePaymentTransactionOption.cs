namespace RenlaRa.Application.Invoices.Commands.ReceivePayment;

/// <summary>
/// What the user wants to do with the payment transaction, or nothing at all.
/// </summary>
public enum ReceivePaymentTransactionOption
{
    /// <summary>
    /// Record the Payment and settle the invoice — no bank-register transaction.
    /// The escape hatch for the CC-backout case: the user keeps whatever
    /// transaction already exists and records the Payment here without it.
    /// </summary>
    NoTransaction,

    /// <summary>A new transaction, the exact inflow, was created from the form.</summary>
    CreateNew,

    /// <summary>An existing transaction the user picked was linked.</summary>
    LinkExisting
}
