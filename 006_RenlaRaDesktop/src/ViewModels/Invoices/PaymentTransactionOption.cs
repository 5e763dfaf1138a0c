namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// What recording a payment does in the ledger: create a deposit transaction (the default), link
/// the payment to an existing transaction, or record it without a transaction.
/// </summary>
public enum PaymentTransactionOption
{
    CreateNew,
    LinkExisting,
    NoTransaction
}

/// <summary>
/// A ledger transaction chosen to back an invoice payment (picked, auto-matched or already linked).
/// </summary>
public record SelectedTransactionInfo(Guid Id, string PayeeDisplayName, string AccountName, DateOnly Date, decimal Amount);
