/*
 * Represents one account reported by a bank provider under a BankConnection and ties its external
 * id to an optional internal Account through InternalAccountId. The factories build Plaid and
 * SimpleFIN accounts; SimpleFIN types are normalized into depository, credit, investment or loan,
 * and an optional starting balance can be set. CreateSkipped builds an account that starts
 * disabled and unlinked. After a sync, UpdateSyncCursor and UpdateBalances record the cursor and
 * balances. CanSync needs the account to be both enabled and linked, so LinkToAccount,
 * UnlinkAccount, Enable and Disable together decide its value, and each mutator calls
 * UpdateModifiedTimestamp.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Represents a linked bank account from a provider (Plaid or SimpleFIN).
/// Maps to an internal Account for transaction storage.
/// </summary>
public class LinkedBankAccount : Entity<LinkedBankAccountId>
{
    public BankConnectionId ConnectionId { get; private set; }
    public string ExternalAccountId { get; private set; }
    public string Name { get; private set; }
    public string AccountType { get; private set; }
    /// <summary>
    /// Mask and Subtype are never null, because they default to empty and the constructor turns
    /// null arguments into empty strings.
    /// </summary>
    public string Mask { get; private set; } = string.Empty;
    public string Subtype { get; private set; } = string.Empty;
    public bool IsEnabled { get; private set; } = true;
    /// <summary>
    /// Null means the account is not linked; together with IsEnabled, this value drives CanSync and
    /// IsSkipped.
    /// </summary>
    public AccountId? InternalAccountId { get; private set; }
    /// <summary>
    /// Stored exactly as given by UpdateSyncCursor, and null until that method is first called.
    /// </summary>
    public string? SyncCursor { get; private set; }
    public DateTime? LastSyncDate { get; private set; }
    public decimal? CurrentBalance { get; private set; }
    public decimal? AvailableBalance { get; private set; }
    /// <summary>
    /// Defaults to USD when no currency is given; the constructor does not check the value passed.
    /// </summary>
    public string CurrencyCode { get; private set; } = "USD";

    // Navigation property
    public BankConnection Connection { get; private set; } = null!;

    // EF Core
    private LinkedBankAccount() { }

    public LinkedBankAccount(
        LinkedBankAccountId id,
        BankConnectionId connectionId,
        string externalAccountId,
        string name,
        string accountType,
        string? mask = null,
        string? subtype = null,
        string currencyCode = "USD")
        : base(id)
    {
        // External id, name and account type are checked with Guard, but mask, subtype and
        // currency code are not.
        Guard.NotNullOrWhiteSpace(externalAccountId, nameof(externalAccountId));
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.NotNullOrWhiteSpace(accountType, nameof(accountType));

        ConnectionId = connectionId;
        ExternalAccountId = externalAccountId;
        Name = name;
        AccountType = accountType;
        Mask = mask ?? string.Empty;
        Subtype = subtype ?? string.Empty;
        CurrencyCode = currencyCode;
        // New accounts start enabled but unlinked, so CanSync stays false until LinkToAccount is
        // called.
        IsEnabled = true;
    }

    /// <summary>
    /// Factory method for creating a Plaid linked account.
    /// </summary>
    public static LinkedBankAccount CreateFromPlaid(
        BankConnectionId connectionId,
        string plaidAccountId,
        string name,
        string type,
        string? mask = null,
        string? subtype = null,
        string currencyCode = "USD")
    {
        // The Plaid type is stored as passed, with no mapping, and the Is...Account checks compare
        // it without regard to case.
        return new LinkedBankAccount(
            LinkedBankAccountId.New(),
            connectionId,
            plaidAccountId,
            name,
            type,
            mask,
            subtype,
            currencyCode);
    }

    /// <summary>
    /// Factory method for creating a SimpleFIN linked account.
    /// </summary>
    public static LinkedBankAccount CreateFromSimpleFin(
        BankConnectionId connectionId,
        string externalAccountId,
        string name,
        string accountType,
        string? mask = null,
        string currencyCode = "USD",
        decimal? currentBalance = null)
    {
        // Mapping happens before the constructor runs, so the stored type is always one of the
        // four normalized values.
        var normalizedType = MapSimpleFinAccountType(accountType);

        var account = new LinkedBankAccount(
            LinkedBankAccountId.New(),
            connectionId,
            externalAccountId,
            name,
            normalizedType,
            mask,
            null,
            currencyCode);

        // A starting balance is set through UpdateBalances, which also sets AvailableBalance to
        // null; without a starting balance both balances stay null.
        if (currentBalance.HasValue)
        {
            account.UpdateBalances(currentBalance, null);
        }

        return account;
    }

    /// <summary>
    /// Factory method for creating a skipped SimpleFIN account.
    /// </summary>
    public static LinkedBankAccount CreateSkipped(
        BankConnectionId connectionId,
        string externalAccountId,
        string name,
        string accountType,
        string? mask = null,
        string currencyCode = "USD")
    {
        // The type is not normalized here. The object initializer can set IsEnabled and
        // InternalAccountId because their private setters are reachable inside the class, and the
        // result has IsSkipped true.
        return new LinkedBankAccount(
            LinkedBankAccountId.New(),
            connectionId,
            externalAccountId,
            name,
            accountType,
            mask,
            null,
            currencyCode)
        {
            IsEnabled = false,
            InternalAccountId = null
        };
    }

    /// <summary>
    /// Maps SimpleFIN account types to internal account types.
    /// </summary>
    private static string MapSimpleFinAccountType(string simpleFinType)
    {
        // Matching ignores case through ToLowerInvariant. For example, "Credit Card" becomes
        // "credit card" and maps to credit, and "Mortgage" maps to loan. Any unlisted value,
        // including a blank one, falls back to depository.
        return simpleFinType.ToLowerInvariant() switch
        {
            "checking" => "depository",
            "savings" => "depository",
            "credit" or "credit card" => "credit",
            "investment" or "brokerage" => "investment",
            "loan" => "loan",
            "mortgage" => "loan",
            _ => "depository" // Default fallback
        };
    }

    /// <summary>
    /// Links this external account to an internal account.
    /// </summary>
    public void LinkToAccount(AccountId accountId)
    {
        // Replaces any earlier link without a check; an enabled account becomes able to sync once
        // it is linked.
        InternalAccountId = accountId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Unlinks from the internal account.
    /// </summary>
    public void UnlinkAccount()
    {
        // Clearing the link makes CanSync false, and if the account is also disabled, IsSkipped
        // becomes true.
        InternalAccountId = null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Enables sync for this account.
    /// </summary>
    public void Enable()
    {
        IsEnabled = true;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Disables sync for this account.
    /// </summary>
    public void Disable()
    {
        IsEnabled = false;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the sync cursor and date after a successful sync.
    /// </summary>
    public void UpdateSyncCursor(string cursor, DateTime syncDate)
    {
        // Cursor and date are written together, so LastSyncDate records when this cursor was
        // saved.
        SyncCursor = cursor;
        LastSyncDate = syncDate;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates balance information.
    /// </summary>
    public void UpdateBalances(decimal? currentBalance, decimal? availableBalance)
    {
        // Both values are replaced, so passing null for one of them clears it rather than keeping
        // the old figure.
        CurrentBalance = currentBalance;
        AvailableBalance = availableBalance;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates account info from provider.
    /// </summary>
    public void UpdateAccountInfo(string name, string? mask = null)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Name = name;
        // A null mask keeps the current one, while an empty string overwrites it.
        if (mask is not null)
        {
            Mask = mask;
        }
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// For example, an enabled account with InternalAccountId set gives true, while an enabled but
    /// unlinked account, or a linked but disabled one, gives false.
    /// </summary>
    public bool CanSync => IsEnabled && InternalAccountId != null;

    public bool IsDepositoryAccount => AccountType.Equals("depository", StringComparison.OrdinalIgnoreCase);
    public bool IsCreditAccount => AccountType.Equals("credit", StringComparison.OrdinalIgnoreCase);
    public bool IsInvestmentAccount => AccountType.Equals("investment", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An account made by CreateSkipped meets this test, and so does one that is later disabled and
    /// unlinked; a disabled account that is still linked is not skipped.
    /// </summary>
    public bool IsSkipped => !IsEnabled && InternalAccountId == null;
}
