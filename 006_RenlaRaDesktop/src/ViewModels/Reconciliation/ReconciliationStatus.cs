namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// How a transaction row stands against the statement during reconciliation.
/// </summary>
public enum ReconciliationStatus
{
    Matched,
    Check,
    Missing,
    Duplicate,
    Error
}
