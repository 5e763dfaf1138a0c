/*
 * Plain data shapes for bank connections. A connection record carries institution details, status,
 * sync timestamps, a token expiry, a new-transaction count and its linked accounts. A separate
 * shape describes a discovered account with its balance and currency.
 */
namespace RenlaRa.Application.Banking.Services;

public class BankConnectionInfo
{
    public Guid Id { get; set; }
    public string InstitutionName { get; set; } = string.Empty;
    public string InstitutionDomain { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so callers can enumerate LinkedAccounts without a null check
    /// when no accounts were assigned.
    /// </summary>
    public IReadOnlyList<LinkedBankAccountInfo> LinkedAccounts { get; set; } = Array.Empty<LinkedBankAccountInfo>();
    public BankConnectionStatusInfo Status { get; set; }
    public DateTime? LastSuccessfulSync { get; set; }
    public DateTime? LastAttemptedSync { get; set; }
    public string? LastError { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? TokenExpirationDate { get; set; }
    public int NewTransactionsCount { get; set; }
}

public class DiscoveredBankAccount
{
    public string ExternalId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string InstitutionName { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public string MaskedNumber { get; set; } = string.Empty;
    /// <summary>
    /// Currency falls back to "USD" whenever the creator does not set it.
    /// </summary>
    public string Currency { get; set; } = "USD";
    public decimal Balance { get; set; }
    public DateTime BalanceDate { get; set; }
}

public class LinkedBankAccountInfo
{
    public Guid Id { get; set; }
    public string ExternalId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string MaskedNumber { get; set; } = string.Empty;
    /// <summary>
    /// Both fields are nullable, so a linked account can exist without any internal account id or
    /// name attached.
    /// </summary>
    public Guid? InternalAccountId { get; set; }
    public string? InternalAccountName { get; set; }
    public bool IsEnabled { get; set; }
    public decimal CurrentBalance { get; set; }
    public DateTime? LastSyncDate { get; set; }
    public string AccountType { get; set; } = string.Empty;
}
