using System;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Status of a transaction
/// </summary>
public enum TransactionStatus
{
    /// <summary>
    /// Transaction is pending (not yet cleared)
    /// </summary>
    Pending = 0,

    /// <summary>
    /// Transaction has been imported from bank download
    /// </summary>
    [Obsolete("Use Pending instead. ImportSource tracks whether a transaction came from a bank download.")]
    Downloaded = 5,

    /// <summary>
    /// Transaction has cleared the bank
    /// </summary>
    Cleared = 1,

    /// <summary>
    /// Transaction has been reconciled
    /// </summary>
    Reconciled = 2,

    /// <summary>
    /// Transaction has been voided
    /// </summary>
    Void = 3,

    /// <summary>
    /// Transaction has been excluded from categorization/reports (review/scratch transaction)
    /// </summary>
    Excluded = 4,

    /// <summary>
    /// Transaction has not been reviewed yet; editable and counted as needing review
    /// </summary>
    Unreviewed = 6
}
