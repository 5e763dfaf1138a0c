namespace RenlaRa.Domain.Banking.ValueObjects;

/// <summary>
/// Status of bank account synchronization
/// </summary>
public enum BankSyncStatus
{
    /// <summary>Account is not connected to a bank connection</summary>
    NotConnected = 0,

    /// <summary>Account is connected and synced</summary>
    Synced = 1,

    /// <summary>Sync is in progress</summary>
    Syncing = 2,

    /// <summary>Sync failed with error</summary>
    Error = 3,

    /// <summary>Bank connection needs re-authentication</summary>
    NeedsReauth = 4
}
