/*
 * Models one bank link through Plaid or SimpleFIN as an aggregate root that tracks an encrypted
 * access token, sync timestamps, the last error and a status that its methods move between Active,
 * Syncing, Error, AuthenticationRequired and Disabled. The two static factories give the
 * connection a new id and the matching provider. CanSync is true only while the status is Active,
 * so a connection that is syncing, failed, needs re-authentication or is disabled reports false
 * until RecordSuccessfulSync, UpdateAccessToken or Enable restores Active. Each mutator calls
 * IncrementVersion, and the linked-account methods do so only when the list actually changes.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Represents a connection to a bank via a provider (Plaid or SimpleFIN).
/// </summary>
public class BankConnection : AggregateRoot<BankConnectionId>
{
    public string InstitutionName { get; private set; }
    public BankProvider Provider { get; private set; }
    /// <summary>
    /// Holds the Plaid item id or the SimpleFIN institution URL, depending on which factory built
    /// the connection.
    /// </summary>
    public string InstitutionId { get; private set; }
    /// <summary>
    /// This class only stores and replaces the token value; it never reads its contents.
    /// </summary>
    public string AccessTokenEncrypted { get; private set; }
    public BankConnectionStatus Status { get; private set; }
    public DateTime? LastSuccessfulSync { get; private set; }
    public DateTime? LastAttemptedSync { get; private set; }
    public string? LastError { get; private set; }
    /// <summary>
    /// Null means no known expiry, which keeps both IsTokenExpiringSoon and IsTokenExpired false.
    /// </summary>
    public DateTime? TokenExpirationDate { get; private set; }
    public string? InstitutionDomain { get; private set; }
    public string? UserId { get; private set; }

    /// <summary>
    /// Backing list for LinkedAccounts; callers see it read-only and can change it only through
    /// AddLinkedAccount and RemoveLinkedAccount.
    /// </summary>
    private readonly List<LinkedBankAccount> _linkedAccounts = new();

    // EF Core
    private BankConnection() { }

    public BankConnection(
        BankConnectionId id,
        string institutionName,
        BankProvider provider,
        string institutionId,
        string accessTokenEncrypted,
        string? userId = null)
        : base(id)
    {
        // Name, institution id and token are checked with Guard before any property is set, while
        // userId may stay null.
        Guard.NotNullOrWhiteSpace(institutionName, nameof(institutionName));
        Guard.NotNullOrWhiteSpace(institutionId, nameof(institutionId));
        Guard.NotNullOrWhiteSpace(accessTokenEncrypted, nameof(accessTokenEncrypted));

        InstitutionName = institutionName;
        Provider = provider;
        InstitutionId = institutionId;
        AccessTokenEncrypted = accessTokenEncrypted;
        UserId = userId;
        // A new connection starts Active, so CanSync is true straight away.
        Status = BankConnectionStatus.Active;
    }

    /// <summary>
    /// Factory method for creating a Plaid connection.
    /// </summary>
    public static BankConnection CreatePlaidConnection(
        string institutionName,
        string itemId,
        string accessTokenEncrypted,
        string? userId = null,
        string? institutionDomain = null)
    {
        var connection = new BankConnection(
            BankConnectionId.New(),
            institutionName,
            BankProvider.Plaid,
            itemId,
            accessTokenEncrypted,
            userId);
        // The constructor has no domain parameter, so the domain is set afterwards, and this step
        // does not call IncrementVersion.
        connection.InstitutionDomain = institutionDomain;
        return connection;
    }

    /// <summary>
    /// Factory method for creating a SimpleFIN connection.
    /// </summary>
    public static BankConnection CreateSimpleFinConnection(
        string institutionName,
        string institutionUrl,
        string accessTokenEncrypted,
        string? userId = null)
    {
        // SimpleFIN connections start without a domain; UpdateInstitutionInfo can fill in the name
        // and domain later.
        return new BankConnection(
            BankConnectionId.New(),
            institutionName,
            BankProvider.SimpleFIN,
            institutionUrl,
            accessTokenEncrypted,
            userId);
    }

    /// <summary>
    /// Records a successful sync.
    /// </summary>
    public void RecordSuccessfulSync(DateTime syncTime)
    {
        // Both timestamps get the same value, and clearing LastError together with the move to
        // Active makes CanSync true again after an Error or Syncing state.
        LastSuccessfulSync = syncTime;
        LastAttemptedSync = syncTime;
        LastError = null;
        Status = BankConnectionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Records a failed sync attempt.
    /// </summary>
    public void RecordFailedSync(DateTime attemptTime, string errorMessage)
    {
        Guard.NotNullOrWhiteSpace(errorMessage, nameof(errorMessage));

        // LastSuccessfulSync is left untouched, so the last good sync time survives a failure.
        LastAttemptedSync = attemptTime;
        LastError = errorMessage;
        Status = BankConnectionStatus.Error;
        IncrementVersion();
    }

    /// <summary>
    /// Marks the connection as requiring re-authentication.
    /// </summary>
    public void RequireReauthentication(string reason)
    {
        // The reason is not guarded here and can be null or blank, unlike the message passed to
        // RecordFailedSync.
        Status = BankConnectionStatus.AuthenticationRequired;
        LastError = reason;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the access token (after re-authentication).
    /// </summary>
    public void UpdateAccessToken(string newAccessTokenEncrypted, DateTime? newExpirationDate = null)
    {
        Guard.NotNullOrWhiteSpace(newAccessTokenEncrypted, nameof(newAccessTokenEncrypted));

        AccessTokenEncrypted = newAccessTokenEncrypted;
        // Passing no expiration clears any earlier TokenExpirationDate, which turns both expiry
        // checks off.
        TokenExpirationDate = newExpirationDate;
        // A new token moves the connection from AuthenticationRequired or Error back to Active.
        Status = BankConnectionStatus.Active;
        LastError = null;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the token expiration date.
    /// </summary>
    public void SetTokenExpiration(DateTime expirationDate)
    {
        TokenExpirationDate = expirationDate;
        IncrementVersion();
    }

    /// <summary>
    /// Disables the connection (user paused it).
    /// </summary>
    public void Disable()
    {
        // There is no status check here, so a connection in any state, including Syncing, can be
        // disabled.
        Status = BankConnectionStatus.Disabled;
        IncrementVersion();
    }

    /// <summary>
    /// Enables a previously disabled connection.
    /// </summary>
    public void Enable()
    {
        // Enabling works only from Disabled; calling it on an Active or Error connection fails the
        // Guard.Require check.
        Guard.Require(Status == BankConnectionStatus.Disabled,
            "Only disabled connections can be enabled.");

        Status = BankConnectionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Updates institution info (for SimpleFIN after first account fetch).
    /// </summary>
    public void UpdateInstitutionInfo(string name, string? domain = null)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        InstitutionName = name;
        InstitutionDomain = domain;
        IncrementVersion();
    }

    /// <summary>
    /// Marks as syncing in progress.
    /// </summary>
    public void StartSync()
    {
        Status = BankConnectionStatus.Syncing;
        // Unlike the Record methods, this takes the attempt time from DateTime.UtcNow rather than
        // from the caller.
        LastAttemptedSync = DateTime.UtcNow;
        IncrementVersion();
    }

    // Computed properties

    public bool CanSync => Status == BankConnectionStatus.Active;

    /// <summary>
    /// True when the expiry falls within seven days from now, and this includes tokens that have
    /// already expired. For example, an expiry of now plus 3 days gives true, while now plus 10
    /// days gives false.
    /// </summary>
    public bool IsTokenExpiringSoon =>
        TokenExpirationDate.HasValue &&
        TokenExpirationDate.Value <= DateTime.UtcNow.AddDays(7);

    /// <summary>
    /// Compared against DateTime.UtcNow, so stored expiry dates are read as UTC.
    /// </summary>
    public bool IsTokenExpired =>
        TokenExpirationDate.HasValue &&
        TokenExpirationDate.Value <= DateTime.UtcNow;

    public bool IsPlaidConnection => Provider == BankProvider.Plaid;
    public bool IsSimpleFinConnection => Provider == BankProvider.SimpleFIN;

    public IReadOnlyCollection<LinkedBankAccount> LinkedAccounts => _linkedAccounts.AsReadOnly();

    public void AddLinkedAccount(LinkedBankAccount account)
    {
        Guard.NotNull(account, nameof(account));
        // Rejects any account whose ConnectionId differs from this connection's Id.
        Guard.Require(account.ConnectionId == Id, "Account must belong to this connection.");

        // Contains relies on LinkedBankAccount equality, so an account that is already present is
        // ignored and the version stays the same.
        if (!_linkedAccounts.Contains(account))
        {
            _linkedAccounts.Add(account);
            IncrementVersion();
        }
    }

    public void RemoveLinkedAccount(LinkedBankAccount account)
    {
        // Remove returns false when the account is absent, so the version changes only when an
        // account was actually removed.
        if (_linkedAccounts.Remove(account))
        {
            IncrementVersion();
        }
    }
}
