namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Status of a connection during a sync operation
/// </summary>
public enum SyncProgressStatus
{
    /// <summary>
    /// Error is a final state, like Complete.
    /// </summary>
    Waiting,
    Downloading,
    Processing,
    Complete,
    Error
}
