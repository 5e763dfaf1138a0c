/*
 * Tracks a user's link to a wallet address on one blockchain network and the account it feeds.
 * Create checks the address, label and account, then starts the connection enabled. The sync
 * recorders keep three values together: LastSyncDate, LastSyncAttempt and LastError. Each method
 * that changes state calls IncrementVersion, but only when something actually changed. Setters
 * that are given their current value return early and leave the version alone.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Aggregate root representing a user's connection to a blockchain wallet.
/// </summary>
public class WalletConnection : AggregateRoot<WalletConnectionId>
{
    public string Address { get; private set; } = default!;
    public BlockchainNetwork Chain { get; private set; }
    public string Label { get; private set; } = default!;
    public AccountId AccountId { get; private set; } = default!;

    public DateTime? LastSyncDate { get; private set; }
    public DateTime? LastSyncAttempt { get; private set; }
    public string? LastError { get; private set; }
    public bool IsEnabled { get; private set; }

    private WalletConnection() { }

    private WalletConnection(
        WalletConnectionId id,
        string address,
        BlockchainNetwork chain,
        string label,
        AccountId accountId) : base(id)
    {
        Guard.NotNullOrWhiteSpace(address, nameof(address));
        Guard.NotNullOrWhiteSpace(label, nameof(label));
        Guard.NotNull(accountId, nameof(accountId));
        // The account must be neither null nor empty, and ChangeAccount enforces the same rule
        // later.
        Guard.Require(!accountId.IsEmpty, "Account ID cannot be empty.");

        // Address and label are stored trimmed. Chain is stored as given.
        Address = address.Trim();
        Chain = chain;
        Label = label.Trim();
        AccountId = accountId;
        IsEnabled = true;
    }

    public static WalletConnection Create(
        string address,
        BlockchainNetwork chain,
        string label,
        AccountId accountId)
    {
        return new WalletConnection(
            WalletConnectionId.New(),
            address,
            chain,
            label,
            accountId);
    }

    /// <summary>
    /// On success the sync date and the attempt time become equal, and any earlier error is
    /// cleared.
    /// </summary>
    public void RecordSuccessfulSync(DateTime syncTime)
    {
        LastSyncDate = syncTime;
        LastSyncAttempt = syncTime;
        LastError = null;
        IncrementVersion();
    }

    /// <summary>
    /// A failure moves only the attempt time and the error, so LastSyncDate keeps the last good
    /// sync. For example, a success at 10:00 followed by a failure at 11:00 leaves LastSyncDate at
    /// 10:00, LastSyncAttempt at 11:00 and HasSynced true.
    /// </summary>
    public void RecordFailedSync(DateTime attemptTime, string errorMessage)
    {
        Guard.NotNullOrWhiteSpace(errorMessage, nameof(errorMessage));

        LastSyncAttempt = attemptTime;
        LastError = errorMessage;
        IncrementVersion();
    }

    public void UpdateLabel(string newLabel)
    {
        Guard.NotNullOrWhiteSpace(newLabel, nameof(newLabel));
        var trimmedLabel = newLabel.Trim();
        // The comparison uses the trimmed value, so "Main " against a stored "Main" changes
        // nothing.
        if (Label == trimmedLabel) return;

        Label = trimmedLabel;
        IncrementVersion();
    }

    public void ChangeAccount(AccountId newAccountId)
    {
        Guard.NotNull(newAccountId, nameof(newAccountId));
        Guard.Require(!newAccountId.IsEmpty, "Account ID cannot be empty.");

        if (AccountId == newAccountId) return;

        AccountId = newAccountId;
        IncrementVersion();
    }

    public void Disable()
    {
        if (!IsEnabled) return;

        IsEnabled = false;
        IncrementVersion();
    }

    public void Enable()
    {
        if (IsEnabled) return;

        IsEnabled = true;
        IncrementVersion();
    }

    /// <summary>
    /// CanSync depends only on IsEnabled. A stored LastError does not block another sync.
    /// </summary>
    public bool CanSync => IsEnabled;
    public bool HasSynced => LastSyncDate.HasValue;
}
