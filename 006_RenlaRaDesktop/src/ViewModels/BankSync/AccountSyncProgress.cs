namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Progress of one account while the setup wizard runs its first sync.
/// </summary>
public enum AccountSyncProgress
{
    Waiting,
    Syncing,
    Complete,
    Error
}
