namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// DTO for account cards showing banking balances and sync status.
/// </summary>
public class AccountCardDto
{
    public Guid AccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    /// <summary>
    /// These string literals must match the ones tested by HasSyncError and IsConnected below; any
    /// other status, including null, counts as connected with no error.
    /// </summary>
    public string SyncStatus { get; set; } = "NotConnected";

    /// <summary>
    /// Gets or sets the account type (Checking, Savings, Credit, etc.).
    /// </summary>
    public string AccountType { get; set; } = "Checking";

    /// <summary>
    /// Gets or sets the usage type for filtering (Personal, Business, or Both).
    /// </summary>
    public string UsageType { get; set; } = "Personal";

    /// <summary>
    /// Gets or sets whether to include this account in net worth calculations.
    /// </summary>
    public bool IncludeInNetWorth { get; set; } = true;

    /// <summary>
    /// Computed balance for backwards compatibility.
    /// Returns ClearedBalance + PendingTransactionBalance.
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>
    /// Bank-reported balance from API sync.
    /// </summary>
    public decimal? BankReportedBalance { get; set; }

    /// <summary>
    /// Balance of cleared transactions only.
    /// </summary>
    public decimal ClearedBalance { get; set; }

    /// <summary>
    /// Net amount of pending (unreconciled) transactions.
    /// </summary>
    public decimal PendingTransactionBalance { get; set; }

    /// <summary>
    /// Number of pending transactions awaiting review.
    /// </summary>
    public int PendingCount { get; set; }

    /// <summary>
    /// Number of uncategorized transactions.
    /// </summary>
    public int UncategorizedCount { get; set; }

    /// <summary>
    /// When the account was last synced.
    /// </summary>
    public DateTime? LastSyncedAt { get; set; }

    /// <summary>
    /// Whether the account has pending transactions needing review.
    /// </summary>
    public bool HasPendingTransactions => PendingCount > 0;

    /// <summary>
    /// Whether the account has uncategorized transactions.
    /// </summary>
    public bool NeedsAttention => UncategorizedCount > 0;

    /// <summary>
    /// Whether the account hasn't been synced in over 7 days.
    /// </summary>
    public bool IsStale => LastSyncedAt.HasValue && (DateTime.UtcNow - LastSyncedAt.Value) > TimeSpan.FromDays(7);

    /// <summary>
    /// Whether there's a sync error.
    /// </summary>
    public bool HasSyncError => SyncStatus is "Error" or "NeedsReauth";

    /// <summary>
    /// Whether the account is connected (not NotConnected).
    /// </summary>
    public bool IsConnected => SyncStatus != "NotConnected";

    /// <summary>
    /// Bank or institution name.
    /// </summary>
    public string? InstitutionName { get; set; }

    /// <summary>
    /// Masked account number (e.g., "****1234").
    /// </summary>
    public string? AccountNumberMasked { get; set; }

    /// <summary>
    /// Account notes.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// When true, flip the sign of amounts read from CSV/OFX/PDF account statements
    /// for this account (e.g. for investment accounts whose source statement inverts
    /// gain/loss). Applies to new statement imports only.
    /// </summary>
    public bool NegateStatementAmounts { get; set; }
}
