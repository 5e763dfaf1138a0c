namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Event args raised after a Financial Plan tick materializes recurring occurrences
/// into real ledger transactions — lets ledger/account views refresh in place.
/// </summary>
public class TransactionsGeneratedEventArgs : EventArgs
{
    /// <summary>Number of ledger transactions created by the tick.</summary>
    public int Count { get; }

    /// <summary>Ids of the created ledger transactions.</summary>
    public IReadOnlyList<Guid> TransactionIds { get; }

    /// <summary>
    /// Count and TransactionIds are stored as given; nothing here checks that the count matches the
    /// list length.
    /// </summary>
    public TransactionsGeneratedEventArgs(int count, IReadOnlyList<Guid> transactionIds)
    {
        Count = count;
        TransactionIds = transactionIds;
    }
}
