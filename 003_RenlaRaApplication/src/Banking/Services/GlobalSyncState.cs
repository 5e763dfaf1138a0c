namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Global sync state for aggregate status
/// </summary>
public enum GlobalSyncState
{
    /// <summary>
    /// HasIssues means the sync completed; Error means it failed.
    /// </summary>
    Idle,        // Nothing happening
    Syncing,     // Sync in progress
    HasIssues,   // Completed but with errors/warnings
    Error        // Sync failed
}
