using RenlaRa.Domain.Accounts.Events;
using RenlaRa.Domain.Accounts.ValueObjects;
using RenlaRa.Domain.Banking.ValueObjects;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Aggregate root representing a financial account (bank, credit card, loan, investment, etc.)
/// </summary>
public class Account : AggregateRoot<AccountId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only; it sets no fields, so a loaded
    /// entity gets its state from the mapped columns, not from the public constructor's checks.
    /// </summary>
    private Account() : base() { } // EF Core

    public Account(
        AccountId id,
        string name,
        AccountType type,
        Currency currency,
        DateOnly openedOn,
        Money startingBalance,
        MoneyRange withdrawalBounds,
        MoneyRange depositBounds,
        UsageType usageType = UsageType.Personal,
        string? institutionName = null,
        string? notes = null)
        : base(id)
    {
        // Whitespace-only names are rejected here; any other name is stored trimmed below, so "
        // Chase " is saved as "Chase".
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Account name cannot be empty", nameof(name));

        // Every amount on the account must share one currency, so balances and bounds can be
        // compared without conversion.
        if (startingBalance.Currency != currency)
            throw new ArgumentException("Starting balance currency must match account currency", nameof(startingBalance));

        // Both ends of each range are checked because a MoneyRange may hold a different currency
        // at each end.
        if (withdrawalBounds.Minimum.Currency != currency || withdrawalBounds.Maximum.Currency != currency)
            throw new ArgumentException("Withdrawal bounds currency must match account currency", nameof(withdrawalBounds));

        if (depositBounds.Minimum.Currency != currency || depositBounds.Maximum.Currency != currency)
            throw new ArgumentException("Deposit bounds currency must match account currency", nameof(depositBounds));

        Name = name.Trim();
        Type = type;
        Currency = currency;
        OpenedOn = openedOn;
        StartingBalance = startingBalance;
        WithdrawalBounds = withdrawalBounds;
        DepositBounds = depositBounds;
        UsageType = usageType;
        // Optional text fields stay null when not given; only non-null values are trimmed.
        InstitutionName = institutionName?.Trim();
        Notes = notes?.Trim();
        // New accounts always start active; Deactivate is the only path to inactive.
        IsActive = true;

        // The event carries the name as passed in, before trimming, while Name holds the trimmed
        // value.
        AddDomainEvent(new AccountCreated(id, name, type, currency, startingBalance));
    }

    public string Name { get; private set; } = null!;
    public AccountType Type { get; private set; }
    public Currency Currency { get; private set; }
    public DateOnly OpenedOn { get; private set; }
    public Money StartingBalance { get; private set; }
    public MoneyRange WithdrawalBounds { get; private set; } = null!;
    public MoneyRange DepositBounds { get; private set; } = null!;
    public bool IsActive { get; private set; }
    public UsageType UsageType { get; private set; }
    public string? InstitutionName { get; private set; }
    public string? Notes { get; private set; }

    // Display order for sorting
    public int DisplayOrder { get; private set; }
    public string? SortName { get; private set; }

    // Plaid integration
    public BankConnectionId? BankConnectionId { get; private set; }
    /// <summary>
    /// These Plaid fields are set together by LinkToPlaid and cleared together by UnlinkFromPlaid.
    /// </summary>
    public string? PlaidAccountId { get; private set; }
    public string? PlaidAccountMask { get; private set; }
    /// <summary>
    /// Linking resets this to NotConnected; only RecordBankSyncSuccess moves it to Synced.
    /// </summary>
    public BankSyncStatus BankSyncStatus { get; private set; } = BankSyncStatus.NotConnected;
    public DateTime? LastBankSync { get; private set; }
    public string? LastBankSyncError { get; private set; }

    // Account grouping for hierarchical display
    public AccountGroupId? GroupId { get; private set; }
    /// <summary>
    /// This value is only meaningful while GroupId is set; RemoveFromGroup resets it to 0.
    /// </summary>
    public int GroupDisplayOrder { get; private set; }

    // Business association
    public Guid? BusinessId { get; private set; }

    /// <summary>
    /// Derived from Type - not persisted
    /// </summary>
    public FinancialClass FinancialClass => Type switch
    {
        AccountType.Checking or AccountType.Savings or AccountType.Cash or AccountType.MoneyMarket
            or AccountType.Brokerage or AccountType.TraditionalIRA or AccountType.RothIRA
            or AccountType.Account401k or AccountType.Account403b or AccountType.Plan529
            or AccountType.HSA or AccountType.CryptoWallet or AccountType.RSU
            or AccountType.RealEstate or AccountType.Vehicle or AccountType.OtherAsset
            or AccountType.AccountsReceivable => Accounts.FinancialClass.Asset,  // Customer owes us money - asset
        _ => Accounts.FinancialClass.Liability // Credit/Loan types and AP - liability
    };

    /// <summary>
    /// Updates the account
    /// </summary>
    public void Update(string name, MoneyRange withdrawalBounds, MoneyRange depositBounds, string? institutionName, string? notes, UsageType? usageType = null)
    {
        // Update applies the same name and currency rules as the constructor, but the currency
        // itself can never change after creation.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Account name cannot be empty", nameof(name));

        if (withdrawalBounds.Minimum.Currency != Currency || withdrawalBounds.Maximum.Currency != Currency)
            throw new ArgumentException("Withdrawal bounds currency must match account currency", nameof(withdrawalBounds));

        if (depositBounds.Minimum.Currency != Currency || depositBounds.Maximum.Currency != Currency)
            throw new ArgumentException("Deposit bounds currency must match account currency", nameof(depositBounds));

        Name = name.Trim();
        WithdrawalBounds = withdrawalBounds;
        DepositBounds = depositBounds;
        InstitutionName = institutionName?.Trim();
        Notes = notes?.Trim();
        // A null usageType keeps the current value, so callers can leave it unchanged.
        if (usageType.HasValue)
            UsageType = usageType.Value;

        // The event carries the trimmed name, unlike AccountCreated.
        AddDomainEvent(new AccountUpdated(Id, Name));
    }

    /// <summary>
    /// Activates the account
    /// </summary>
    public void Activate()
    {
        // Calling this twice is a no-op and raises no second event.
        if (IsActive) return;
        IsActive = true;
        AddDomainEvent(new AccountActivated(Id));
    }

    /// <summary>
    /// Deactivates the account
    /// </summary>
    public void Deactivate()
    {
        // Calling this twice is a no-op and raises no second event.
        if (!IsActive) return;
        IsActive = false;
        AddDomainEvent(new AccountDeactivated(Id));
    }

    /// <summary>
    /// Links this account to a bank connection for Plaid integration
    /// </summary>
    public void LinkToPlaid(BankConnectionId connectionId, string plaidAccountId, string? mask = null)
    {
        // Relinking overwrites any existing link without clearing LastBankSync or
        // LastBankSyncError.
        BankConnectionId = connectionId;
        PlaidAccountId = plaidAccountId;
        PlaidAccountMask = mask;
        BankSyncStatus = BankSyncStatus.NotConnected;
        AddDomainEvent(new AccountLinkedToPlaid(Id, connectionId, plaidAccountId));
    }

    /// <summary>
    /// Unlinks this account from Plaid
    /// </summary>
    public void UnlinkFromPlaid()
    {
        // IsPlaidLinked looks only at BankConnectionId, so an account with a Plaid id but no
        // connection is treated as unlinked and left as is.
        if (!IsPlaidLinked) return;
        // The id is captured before it is cleared so the unlink event can still name the old
        // connection.
        var oldConnectionId = BankConnectionId!;
        BankConnectionId = null;
        PlaidAccountId = null;
        PlaidAccountMask = null;
        BankSyncStatus = BankSyncStatus.NotConnected;
        LastBankSync = null;
        LastBankSyncError = null;
        AddDomainEvent(new AccountUnlinkedFromPlaid(Id, oldConnectionId));
    }

    /// <summary>
    /// Records a successful bank synchronization
    /// </summary>
    public void RecordBankSyncSuccess()
    {
        // The timestamp is recorded in UTC.
        LastBankSync = DateTime.UtcNow;
        BankSyncStatus = BankSyncStatus.Synced;
        LastBankSyncError = null;
    }

    /// <summary>
    /// Records a bank synchronization failure
    /// </summary>
    public void RecordBankSyncError(string errorMessage)
    {
        // LastBankSync is left untouched, so it still shows the last time a sync succeeded.
        BankSyncStatus = BankSyncStatus.Error;
        LastBankSyncError = errorMessage;
    }

    /// <summary>
    /// Updates the account display order within its group
    /// </summary>
    public void SetDisplayOrder(int order)
    {
        DisplayOrder = order;
    }

    /// <summary>
    /// Updates the sort name for alphabetical ordering
    /// </summary>
    public void SetSortName(string? sortName)
    {
        SortName = sortName;
    }

    /// <summary>
    /// Assigns this account to a group
    /// </summary>
    public void AssignToGroup(AccountGroupId groupId, int displayOrder = 0)
    {
        GroupId = groupId;
        GroupDisplayOrder = displayOrder;
    }

    /// <summary>
    /// Removes this account from its group
    /// </summary>
    public void RemoveFromGroup()
    {
        GroupId = null;
        GroupDisplayOrder = 0;
    }

    /// <summary>
    /// Assigns this account to a business
    /// </summary>
    public void AssignToBusiness(Guid businessId)
    {
        BusinessId = businessId;
    }

    /// <summary>
    /// Removes this account from its business
    /// </summary>
    public void RemoveFromBusiness()
    {
        BusinessId = null;
    }

    /// <summary>
    /// Checks if this account is linked to Plaid
    /// </summary>
    public bool IsPlaidLinked => BankConnectionId != null;
}
