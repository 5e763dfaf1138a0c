namespace RenlaRa.Domain.Reconciliation;

/// <summary>
/// Status of a reconciliation session
/// </summary>
public enum ReconciliationStatus
{
    /// <summary>
    /// Reconciliation is in progress
    /// </summary>
    InProgress = 0,

    /// <summary>
    /// Reconciliation has been completed/balanced
    /// </summary>
    Completed = 1,

    /// <summary>
    /// Reconciliation was cancelled without completing
    /// </summary>
    Cancelled = 2,

    /// <summary>
    /// Reconciliation was completed, then undone during the undo window
    /// </summary>
    Undone = 3
}
