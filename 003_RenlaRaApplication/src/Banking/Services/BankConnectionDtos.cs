/*
 * Plain data records that carry bank connection details, per-account mappings, sync progress and
 * sync settings between the bank sync service and its callers. All but SyncSettings use init-only
 * properties, so they are filled by object initializers and copied with `with` expressions.
 * Non-nullable strings and the Accounts list default to empty values rather than null, so readers
 * need no null check for them.
 */
using RenlaRa.Application.Banking.Records;


namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Account mapping from bank to local account
/// </summary>
public record AccountMappingInfo
{
    public string ExternalAccountId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? OfficialName { get; init; }
    public decimal Balance { get; init; }
    /// <summary>
    /// Falls back to "USD" when an initializer omits it.
    /// </summary>
    public string Currency { get; init; } = "USD";
    public string Type { get; init; } = string.Empty;  // depository, credit, investment, loan
    public string? Subtype { get; init; }  // checking, savings, etc.
    public string? Mask { get; init; }
    public string? Institution { get; init; }
}

/// <summary>
/// Progress information for sync operations
/// </summary>
public record SyncProgressInfo
{
    public Guid ConnectionId { get; init; }
    public string ConnectionName { get; init; } = string.Empty;
    public SyncProgressStatus Status { get; init; }
    public int CurrentConnection { get; init; }
    public int TotalConnections { get; init; }
    public string Message { get; init; } = string.Empty;
    public double OverallProgress { get; init; }

    /// <summary>
    /// State and Status share the SyncProgressStatus type but are separate init properties; setting
    /// one leaves the other at its default, Waiting.
    /// </summary>
    public SyncProgressStatus State { get; init; }
    public string? Details { get; init; }
    public int AccountsTotal { get; init; }
    public int AccountsProcessed { get; init; }
    public int TransactionsProcessed { get; init; }
    public int NewTransactions { get; init; }
    public int DuplicatesFound { get; init; }
    public int Progress { get; init; }
}

/// <summary>
/// Bank connection info returned to UI
/// </summary>
public record BankConnectionInfo
{
    public Guid Id { get; init; }
    public string InstitutionName { get; init; } = string.Empty;
    public string? InstitutionDomain { get; init; }
    public BankConnectionStatusInfo Status { get; init; }
    public int AccountCount { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a connection with no mappings enumerates zero accounts;
    /// AccountCount is set on its own and is not computed from this list.
    /// </summary>
    public IReadOnlyList<AccountMappingInfo> Accounts { get; init; } = Array.Empty<AccountMappingInfo>();
    public DateTime CreatedAt { get; init; }
    public DateTime? LastSyncedAt { get; init; }
    public DateTime? LastSyncAttempt { get; init; }
    public bool NeedsReconnection { get; init; }
    public string? LastError { get; init; }
    public string? Aggregator { get; init; }
    public string? Balance { get; init; }
}

/// <summary>
/// Sync settings for the application
/// </summary>
public record SyncSettings
{
    /// <summary>
    /// Settable properties, unlike the init-only records above, let a caller edit an instance in
    /// place before passing it to UpdateSyncSettingsAsync.
    /// </summary>
    public bool AutoSyncEnabled { get; set; }
    public SyncFrequency Frequency { get; set; }
    public DateTime? LastFullSync { get; set; }
}
