namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Extension methods for transaction status operations.
/// </summary>
public static class TransactionStatusExtensions
{
    /// <summary>
    /// Determines if transactions with this status can be modified.
    /// </summary>
    public static bool CanEdit(this TransactionStatus status) => status is 
        TransactionStatus.Unreviewed or 
        TransactionStatus.Pending or 
        TransactionStatus.Downloaded;

    /// <summary>
    /// Determines if transactions with this status can be deleted.
    /// </summary>
    public static bool CanDelete(this TransactionStatus status) => status is
        TransactionStatus.Unreviewed or
        TransactionStatus.Pending or
        TransactionStatus.Downloaded;

    /// <summary>
    /// Checks if the transaction has been finalized (cannot be changed except to reconcile).
    /// </summary>
    public static bool IsFinalized(this TransactionStatus status) => status is
        TransactionStatus.Cleared or
        TransactionStatus.Reconciled or
        TransactionStatus.Void;

    /// <summary>
    /// Checks if the transaction is excluded from reports.
    /// </summary>
    public static bool IsExcluded(this TransactionStatus status) => status == TransactionStatus.Excluded;

    /// <summary>
    /// Checks if the transaction excluded status can be restored.
    /// </summary>
    public static bool CanRestore(this TransactionStatus status) => status == TransactionStatus.Excluded;

    /// <summary>
    /// Determines if this status represents a transaction that needs review.
    /// </summary>
    public static bool NeedsReview(this TransactionStatus status) => status is
        TransactionStatus.Unreviewed or
        TransactionStatus.Downloaded;

    /// <summary>
    /// Determines if this status represents an accepted transaction.
    /// </summary>
    public static bool IsAccepted(this TransactionStatus status) => status is
        TransactionStatus.Unreviewed or
        TransactionStatus.Pending or
        TransactionStatus.Cleared or
        TransactionStatus.Downloaded;

    /// <summary>
    /// Checks if the transaction status indicates it came from bank download.
    /// </summary>
    /// <remarks>
    /// Source is not status. Use Transaction.ImportSource instead.
    /// </remarks>
    [Obsolete("Check the transaction's ImportSource property instead of relying on status.")]
    public static bool IsFromBankDownload(this TransactionStatus status) => status == TransactionStatus.Downloaded;
}
