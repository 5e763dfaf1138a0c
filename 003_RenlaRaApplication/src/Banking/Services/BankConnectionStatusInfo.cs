namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Sync status for a bank connection
/// </summary>
public enum BankConnectionStatusInfo
{
    /// <summary>
    /// Syncing is a transient state; the other states persist between syncs.
    /// </summary>
    Active,
    AuthenticationRequired,  // Token expired or revoked
    Error,
    Syncing,
    Disabled
}
