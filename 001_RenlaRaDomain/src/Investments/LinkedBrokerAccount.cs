/*
 * Holds one external broker account under a broker connection, along with its optional link to an
 * internal account, an enabled flag, and the balances and last sync time reported by the provider.
 * Construction requires a non-blank external id and name. Each mutator sets its fields and then
 * calls UpdateModifiedTimestamp. CanSync needs both the enabled flag and a link, so a new account
 * cannot sync until LinkToAccount is called.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents an account linked through a broker connection — any holdings,
/// investments, or blockchain-tracking account that the user wants pulled into the app.
/// </summary>
public class LinkedBrokerAccount : Entity<LinkedBrokerAccountId>
{
    public BrokerConnectionId ConnectionId { get; private set; }
    public string ExternalAccountId { get; private set; }  // Broker's account ID (e.g., Plaid's account_id)
    public string Name { get; private set; }
    public string? AccountType { get; private set; }
    public string? Mask { get; private set; }
    public string CurrencyCode { get; private set; } = "USD";
    public AccountId? InternalAccountId { get; private set; }  // Internal account (created by the app)
    public bool IsEnabled { get; private set; } = true;
    public DateTime? LastSyncDate { get; private set; }
    
    // Balance from broker
    public decimal? TotalValue { get; private set; }
    public decimal? CashBalance { get; private set; }

    // Navigation property
    public BrokerConnection? Connection { get; private set; }

    // EF Core requires parameterless constructor
    private LinkedBrokerAccount() { }

    /// <summary>
    /// Starts enabled, with no internal link, balances or sync date. The currency code is stored as
    /// given, without validation.
    /// </summary>
    public LinkedBrokerAccount(
        LinkedBrokerAccountId id,
        BrokerConnectionId connectionId,
        string externalAccountId,
        string name,
        string? accountType = null,
        string? mask = null,
        string currencyCode = "USD")
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(externalAccountId, nameof(externalAccountId));
        Guard.NotNullOrWhiteSpace(name, nameof(name));

        ConnectionId = connectionId;
        ExternalAccountId = externalAccountId;
        Name = name;
        AccountType = accountType;
        Mask = mask;
        CurrencyCode = currencyCode;
        IsEnabled = true;
    }

    /// <summary>
    /// Factory method for creating from SnapTrade account data.
    /// </summary>
    public static LinkedBrokerAccount CreateFromSnapTrade(
        BrokerConnectionId connectionId,
        string snapTradeAccountId,
        string name,
        string? accountType = null,
        string? mask = null,
        string currencyCode = "USD",
        decimal? totalValue = null,
        decimal? cashBalance = null)
    {
        // The SnapTrade account id becomes ExternalAccountId and goes through the same constructor
        // checks.
        var account = new LinkedBrokerAccount(
            LinkedBrokerAccountId.New(),
            connectionId,
            snapTradeAccountId,
            name,
            accountType,
            mask,
            currencyCode);

        // Balances are only set when supplied; otherwise they stay null.
        if (totalValue.HasValue)
            account.TotalValue = totalValue;
        if (cashBalance.HasValue)
            account.CashBalance = cashBalance;

        return account;
    }

    /// <summary>
    /// Replaces any existing link without checking it, and leaves IsEnabled unchanged.
    /// </summary>
    public void LinkToAccount(AccountId accountId)
    {
        InternalAccountId = accountId;
        UpdateModifiedTimestamp();
    }

    public void UnlinkAccount()
    {
        InternalAccountId = null;
        UpdateModifiedTimestamp();
    }

    public void Enable()
    {
        IsEnabled = true;
        UpdateModifiedTimestamp();
    }

    public void Disable()
    {
        IsEnabled = false;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Unlike the factory, a null argument here overwrites, so passing null clears a stored
    /// balance.
    /// </summary>
    public void UpdateBalances(decimal? totalValue, decimal? cashBalance)
    {
        TotalValue = totalValue;
        CashBalance = cashBalance;
        UpdateModifiedTimestamp();
    }

    public void UpdateLastSyncDate(DateTime syncDate)
    {
        LastSyncDate = syncDate;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the account name, mask and type from the provider.
    /// </summary>
    public void UpdateAccountInfo(string name, string? mask = null, string? accountType = null)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Name = name;
        // A null mask or type keeps the current value, but an empty string replaces it. The name
        // is always replaced.
        if (mask != null) Mask = mask;
        if (accountType != null) AccountType = accountType;
        UpdateModifiedTimestamp();
    }

    public bool CanSync => IsEnabled && InternalAccountId != null;

    /// <summary>
    /// For example, Name "Brokerage" with Mask "1234" gives "Brokerage ****1234"; a null or empty
    /// Mask gives just the Name.
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(Mask) ? Name : $"{Name} ****{Mask}";
}
