namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Sync state of one account in the sync progress dialog.
/// </summary>
public enum SyncStatus
{
    Pending,
    Syncing,
    Complete,
    Error,
    Skipped
}
