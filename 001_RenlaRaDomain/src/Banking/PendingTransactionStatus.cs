namespace RenlaRa.Domain.Banking;

// Taken out of PendingBankTransaction.2.cs, which is not built (it holds another PendingBankTransaction; PendingBankTransaction.cs is built).
/// <summary>
/// Processing status of a pending transaction
/// </summary>
public enum PendingTransactionStatus
{
    /// <summary>Waiting for user review</summary>
    ForReview = 0,

    /// <summary>Linked to an existing manual transaction</summary>
    Matched = 1,

    /// <summary>Accepted as a new transaction</summary>
    Accepted = 2,

    /// <summary>Excluded from review</summary>
    Excluded = 3
}
