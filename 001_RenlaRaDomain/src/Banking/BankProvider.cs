namespace RenlaRa.Domain.Banking;

/// <summary>
/// Bank sync providers supported by the system
/// </summary>
public enum BankProvider
{
    /// <summary>
    /// Values are persisted as numbers; PendingBankTransaction.Source stores a free-form string
    /// instead.
    /// </summary>
    SimpleFIN = 0,
    Plaid = 1,
    Manual = 2
}

/// <summary>
/// Status of a bank connection
/// </summary>
public enum BankConnectionStatus
{
    /// <summary>Connection is active and working normally</summary>
    Active = 0,

    /// <summary>Connection needs user re-authentication</summary>
    AuthenticationRequired = 1,

    /// <summary>Connection has an error but may be recoverable</summary>
    Error = 2,

    /// <summary>Connection is currently syncing</summary>
    Syncing = 3,

    /// <summary>Connection is disabled by user</summary>
    Disabled = 4
}
