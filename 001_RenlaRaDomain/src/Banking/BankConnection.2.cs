using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Configuration for a bank sync connection provider
/// </summary>
public class BankConnection : Entity<BankConnectionId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private BankConnection() : base() { } // EF Core

    public BankConnection(
        BankConnectionId id,
        BankProvider provider,
        string displayName,
        string userId,
        string accessTokenEncrypted,
        string? itemId = null,
        string? institutionId = null,
        string? institutionName = null)
        : base(id)
    {
        // Only the display name is validated, and only later in UpdateDisplayName; the constructor
        // stores every value as given.
        Provider = provider;
        DisplayName = displayName;
        UserId = userId;
        AccessTokenEncrypted = accessTokenEncrypted;
        ItemId = itemId;
        InstitutionId = institutionId;
        InstitutionName = institutionName;
        // New connections start Active with no failures recorded.
        Status = BankConnectionStatus.Active;
    }

    /// <summary>
    /// Bank sync provider being used
    /// </summary>
    public BankProvider Provider { get; private set; }

    /// <summary>
    /// User-friendly name for this connection
    /// </summary>
    public string DisplayName { get; private set; } = null!;

    /// <summary>
    /// External user/client identifier
    /// </summary>
    public string UserId { get; private set; } = null!;

    /// <summary>
    /// Encrypted access token for this connection
    /// </summary>
    public string? AccessTokenEncrypted { get; private set; }

    /// <summary>
    /// Plaid Item ID (provider-specific)
    /// </summary>
    public string? ItemId { get; private set; }

    /// <summary>
    /// External institution identifier
    /// </summary>
    public string? InstitutionId { get; private set; }

    /// <summary>
    /// Name of the bank institution
    /// </summary>
    public string? InstitutionName { get; private set; }

    /// <summary>
    /// When this connection was last synced
    /// </summary>
    public DateTime? LastSyncAttempt { get; private set; }

    /// <summary>
    /// Current status of this connection
    /// </summary>
    public BankConnectionStatus Status { get; private set; }

    /// <summary>
    /// Whether this connection is currently active
    /// </summary>
    public bool IsActive => Status == BankConnectionStatus.Active;

    /// <summary>
    /// When this connection was created
    /// </summary>
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;

    /// <summary>
    /// Newer sync version, if any
    /// </summary>
    public string? NewerSyncVersion { get; private set; }

    /// <summary>
    /// Last error message, if any
    /// </summary>
    public string? LastError { get; private set; }

    /// <summary>
    /// Number of consecutive sync failures
    /// </summary>
    public int ConsecutiveFailures { get; private set; }

    /// <summary>
    /// LinkedBankAccount entities associated with this connection (navigation property for EF Core).
    /// </summary>
    public ICollection<LinkedBankAccount> LinkedAccounts { get; private set; } = new List<LinkedBankAccount>();

    /// <summary>
    /// Updates the connection's display name
    /// </summary>
    public void UpdateDisplayName(string displayName)
    {
        // The new name is stored as given, without trimming.
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException("Display name cannot be null or whitespace", nameof(displayName));

        DisplayName = displayName;
    }

    /// <summary>
    /// Updates the encrypted access token
    /// </summary>
    public void UpdateAccessToken(string accessTokenEncrypted)
    {
        // Changing the token leaves Status unchanged, so an AuthenticationRequired connection
        // stays so until a sync succeeds.
        AccessTokenEncrypted = accessTokenEncrypted;
    }

    /// <summary>
    /// Updates the item ID from Plaid
    /// </summary>
    public void UpdateItemId(string itemId)
    {
        ItemId = itemId;
    }

    /// <summary>
    /// Marks this connection as synced with the specified version
    /// </summary>
    public void MarkSynced(string newerSyncVersion)
    {
        // This also re-enables a Disabled connection, because Status is set to Active with no
        // check.
        NewerSyncVersion = newerSyncVersion;
        LastSyncAttempt = DateTime.UtcNow;
        Status = BankConnectionStatus.Active;
        LastError = null;
        ConsecutiveFailures = 0;

        // LastSyncAttempt was just set above, so .Value is safe here.
        AddDomainEvent(new BankConnectionSynced(Id, newerSyncVersion, LastSyncAttempt.Value));
    }

    /// <summary>
    /// Disables this connection
    /// </summary>
    public void Disable()
    {
        // The status is checked first so repeat calls raise no duplicate event.
        if (Status == BankConnectionStatus.Disabled)
            return;

        var oldStatus = Status;
        Status = BankConnectionStatus.Disabled;

        AddDomainEvent(new BankConnectionStatusChanged(Id, oldStatus, BankConnectionStatus.Disabled, null));
    }

    /// <summary>
    /// Re-enables this connection
    /// </summary>
    public void Enable()
    {
        // Enable only acts on a Disabled connection; Error and AuthenticationRequired are left for
        // RecordSyncSuccess to clear.
        if (Status != BankConnectionStatus.Disabled)
            return;

        var oldStatus = Status;
        Status = BankConnectionStatus.Active;
        // The failure count is reset so CanSync does not stay false after re-enabling.
        ConsecutiveFailures = 0;

        AddDomainEvent(new BankConnectionStatusChanged(Id, oldStatus, BankConnectionStatus.Active, null));
    }

    /// <summary>
    /// Records a successful sync
    /// </summary>
    public void RecordSyncSuccess()
    {
        // Like MarkSynced, this can move a Disabled connection back to Active.
        var oldStatus = Status;
        Status = BankConnectionStatus.Active;
        LastSyncAttempt = DateTime.UtcNow;
        ConsecutiveFailures = 0;
        LastError = null;

        // An event is raised only when the status actually changes.
        if (oldStatus != BankConnectionStatus.Active)
        {
            AddDomainEvent(new BankConnectionStatusChanged(Id, oldStatus, BankConnectionStatus.Active));
        }
    }

    /// <summary>
    /// Records a failed sync attempt
    /// </summary>
    public void RecordSyncFailure(string error, bool requiresReauth = false)
    {
        // Every failure raises an event, even when the status does not change.
        var oldStatus = Status;
        Status = requiresReauth ? BankConnectionStatus.AuthenticationRequired : BankConnectionStatus.Error;
        ConsecutiveFailures++;
        LastSyncAttempt = DateTime.UtcNow;
        LastError = error;

        var eventArgs = new BankConnectionStatusChanged(Id, oldStatus, Status, error);

        AddDomainEvent(eventArgs);

        // On the fifth consecutive failure the connection is disabled, which raises a second event
        // from Error or AuthenticationRequired to Disabled.
        if (ConsecutiveFailures >= 5 && Status != BankConnectionStatus.Disabled)
        {
            Disable();
        }
    }

    /// <summary>
    /// Checks if this connection needs reauthentication
    /// </summary>
    public bool NeedsReauthentication()
    {
        // Only AuthenticationRequired counts; Disabled does not.
        return Status == BankConnectionStatus.AuthenticationRequired;
    }

    /// <summary>
    /// Checks if this connection has too many failures
    /// </summary>
    public bool HasExcessiveFailures(int maxFailures = 5)
    {
        // The default threshold of 5 matches the auto-disable limit in RecordSyncFailure.
        return ConsecutiveFailures >= maxFailures;
    }

    /// <summary>
    /// Checks if this connection can be used for sync operations
    /// </summary>
    public bool CanSync()
    {
        // A connection re-enabled through MarkSynced or RecordSyncSuccess has its count reset, so
        // it can sync again.
        return IsActive && !HasExcessiveFailures();
    }

    /// <summary>
    /// Get display name for status for UI
    /// </summary>
    public string GetStatusDisplayName()
    {
        // The Active branch always yields "Active", since IsActive is derived from the same
        // status.
        return Status switch
        {
            BankConnectionStatus.Active => IsActive ? "Active" : "Inactive",
            BankConnectionStatus.AuthenticationRequired => "Requires Startup Sync",
            BankConnectionStatus.Error => "Error",
            BankConnectionStatus.Syncing => "Syncing",
            BankConnectionStatus.Disabled =>
                ConsecutiveFailures >= 5 ? "Disabled (Too many failures)" : "Disabled",
            _ => Status.ToString()
        };
    }
}
