using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents a connection to a brokerage aggregator service.
/// Supports SnapTrade only for investment account connectivity.
/// </summary>
public class BrokerConnection : AggregateRoot<BrokerConnectionId>
{
    public string UserId { get; private set; } = null!;
    public string UserSecretEncrypted { get; private set; } = null!;
    public string? InstitutionName { get; private set; }
    public BrokerProvider Provider { get; private set; }
    public BrokerConnectionStatus Status { get; private set; }
    public DateTime? LastSuccessfulSync { get; private set; }
    public DateTime? LastAttemptedSync { get; private set; }
    public string? LastError { get; private set; }

    private readonly List<LinkedBrokerAccount> _linkedAccounts = new();

    /// <summary>
    /// EF Core constructor
    /// </summary>
    private BrokerConnection() { }

    /// <summary>
    /// Creates a broker connection for the given provider.
    /// </summary>
    public BrokerConnection(
        BrokerConnectionId id,
        string userId,
        string userSecretEncrypted,
        BrokerProvider provider,
        string? institutionName = null) : base(id)
    {
        // Both values are required up front, so a connection never exists without a user and an
        // encrypted secret.
        Guard.NotNullOrWhiteSpace(userId, nameof(userId));
        Guard.NotNullOrWhiteSpace(userSecretEncrypted, nameof(userSecretEncrypted));

        UserId = userId;
        UserSecretEncrypted = userSecretEncrypted;
        Provider = provider;
        InstitutionName = institutionName;
        // A new connection starts Active, which is the only status for which CanSync is true.
        Status = BrokerConnectionStatus.Active;
    }

    /// <summary>
    /// Creates a new SnapTrade broker connection.
    /// </summary>
    public static BrokerConnection CreateSnapTradeConnection(
        string userId,
        string userSecretEncrypted,
        string? institutionName = null)
    {
        return new BrokerConnection(
            BrokerConnectionId.New(),
            userId,
            userSecretEncrypted,
            BrokerProvider.SnapTrade,
            institutionName);
    }

    /// <summary>
    /// Records a successful sync, clearing any error state.
    /// </summary>
    public void RecordSuccessfulSync(DateTime syncTime)
    {
        LastSuccessfulSync = syncTime;
        // A success also counts as an attempt, so LastAttemptedSync is never earlier than
        // LastSuccessfulSync after this call.
        LastAttemptedSync = syncTime;
        LastError = null;
        // Any prior Error, AuthenticationRequired or Syncing status is overwritten, including
        // Disabled, so a sync recorded on a disabled connection re-enables it.
        Status = BrokerConnectionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Records a failed sync attempt.
    /// </summary>
    public void RecordFailedSync(DateTime attemptTime, string errorMessage)
    {
        Guard.NotNullOrWhiteSpace(errorMessage, nameof(errorMessage));

        // LastSuccessfulSync is left untouched so the last good sync time survives failures.
        LastAttemptedSync = attemptTime;
        LastError = errorMessage;
        Status = BrokerConnectionStatus.Error;
        IncrementVersion();
    }

    /// <summary>
    /// Marks the connection as requiring re-authentication.
    /// </summary>
    public void RequireReauthentication(string reason)
    {
        // The reason is not validated and may be null or empty, unlike the message in
        // RecordFailedSync.
        Status = BrokerConnectionStatus.AuthenticationRequired;
        LastError = reason;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the encrypted user secret (after re-registration).
    /// </summary>
    public void UpdateUserSecret(string newUserSecretEncrypted)
    {
        Guard.NotNullOrWhiteSpace(newUserSecretEncrypted, nameof(newUserSecretEncrypted));
        UserSecretEncrypted = newUserSecretEncrypted;
        // Setting a new secret is treated as recovery from AuthenticationRequired or Error, so the
        // status returns to Active and the error clears.
        Status = BrokerConnectionStatus.Active;
        LastError = null;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the institution display name.
    /// </summary>
    public void UpdateInstitutionName(string? name)
    {
        // Null stays null, but a blank name becomes an empty string rather than null.
        InstitutionName = name?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Disables the connection.
    /// </summary>
    public void Disable()
    {
        Status = BrokerConnectionStatus.Disabled;
        IncrementVersion();
    }

    /// <summary>
    /// Re-enables a disabled connection.
    /// </summary>
    public void Enable()
    {
        // Enabling an Active, Error or Syncing connection throws, so callers must check Status
        // first.
        Guard.Require(Status == BrokerConnectionStatus.Disabled,
            "Only disabled connections can be enabled.");
        Status = BrokerConnectionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Marks the connection as syncing (in-progress).
    /// </summary>
    public void StartSync()
    {
        Status = BrokerConnectionStatus.Syncing;
        // Uses the clock directly, unlike the sync recording methods, which take the time from the
        // caller.
        LastAttemptedSync = DateTime.UtcNow;
        IncrementVersion();
    }

    /// <summary>
    /// Whether the connection is healthy and can be synced.
    /// </summary>
    public bool CanSync => Status == BrokerConnectionStatus.Active;

    /// <summary>
    /// Whether this is a SnapTrade connection.
    /// </summary>
    public bool IsSnapTradeConnection => Provider == BrokerProvider.SnapTrade;

    public IReadOnlyCollection<LinkedBrokerAccount> LinkedAccounts => _linkedAccounts.AsReadOnly();

    /// <summary>
    /// Adds a linked account to this connection.
    /// </summary>
    public void AddLinkedAccount(LinkedBrokerAccount account)
    {
        Guard.NotNull(account, nameof(account));
        // Prevents attaching an account that points at a different connection.
        Guard.Require(
            account.ConnectionId == Id,
            "Account must belong to this connection.");

        // Adding the same account twice is a no-op and does not bump the version.
        if (!_linkedAccounts.Contains(account))
        {
            _linkedAccounts.Add(account);
            IncrementVersion();
        }
    }

    /// <summary>
    /// Removes a linked account from this connection.
    /// </summary>
    public void RemoveLinkedAccount(LinkedBrokerAccount account)
    {
        // Removing an account that is not linked is a no-op with no version change.
        if (_linkedAccounts.Remove(account))
        {
            IncrementVersion();
        }
    }
}
