/*
 * Data shapes for bank syncing. They cover a connection-level sync result with transaction counts
 * and per-account results, live progress, sync settings, and token refresh outcomes. They also
 * cover duplicate candidates with their chosen resolution and an overall sync status. They hold no
 * logic except the computed progress percentage.
 */
namespace RenlaRa.Application.Banking.Services;

public class SyncResultInfo
{
    public Guid ConnectionId { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int NewTransactions { get; set; }
    public int UpdatedTransactions { get; set; }
    public int DuplicateTransactions { get; set; }
    public DateTime SyncTimestamp { get; set; }
    /// <summary>
    /// Defaults to an empty array, so a result with no per-account entries can still be enumerated.
    /// </summary>
    public IReadOnlyList<AccountSyncResult> AccountResults { get; set; } = Array.Empty<AccountSyncResult>();
}

public class AccountSyncResult
{
    public string ExternalAccountId { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public Guid? InternalAccountId { get; set; }
    public int TransactionCount { get; set; }
    /// <summary>
    /// CurrentBalance is nullable here, so a per-account result can report success or failure
    /// without any balance.
    /// </summary>
    public decimal? CurrentBalance { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}

public class SyncProgressInfo
{
    public Guid ConnectionId { get; set; }
    public SyncProgressStatus Status { get; set; }
    public int CompletedAccounts { get; set; }
    public int TotalAccounts { get; set; }
    public int DownloadedTransactions { get; set; }
    public string? StatusMessage { get; set; }
    public string AccountName { get; set; } = string.Empty;
    /// <summary>
    /// Measures finished accounts, not transactions. The cast to double comes before the division;
    /// without it, integer division would yield 0 until every account is done. A zero TotalAccounts
    /// returns 0 instead of dividing. Example: 3 of 4 accounts gives 3.0 / 4 * 100 = 75.
    /// </summary>
    public double ProgressPercentage => TotalAccounts > 0 ? (double)CompletedAccounts / TotalAccounts * 100 : 0;
}

public class SyncSettings
{
    public bool AutoSyncEnabled { get; set; } = true;
    /// <summary>
    /// Unless changed, settings start with auto sync on, every-4-hours frequency, notifications on
    /// and auto-categorizing on.
    /// </summary>
    public SyncFrequency Frequency { get; set; } = SyncFrequency.Every4Hours;
    public bool NotifyOnNewTransactions { get; set; } = true;
    public bool AutoCategorizeDuringSync { get; set; } = true;
}

public class TokenRefreshResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime? NewExpirationDate { get; set; }
}

/// <summary>
/// Pairs a downloaded transaction's payee, date and amount side by side with those of an existing
/// transaction, so the two can be compared.
/// </summary>
public class PotentialDuplicate
{
    public Guid Id { get; set; }
    public string DownloadedPayee { get; set; } = string.Empty;
    public DateTime DownloadedDate { get; set; }
    public decimal DownloadedAmount { get; set; }
    public string ExistingPayee { get; set; } = string.Empty;
    public DateTime ExistingDate { get; set; }
    public decimal ExistingAmount { get; set; }
    public string ExistingSource { get; set; } = string.Empty;
    public Guid ExistingTransactionId { get; set; }
    public DuplicateResolutionChoice SuggestedResolution { get; set; }
}

public class DuplicateResolutionInfo
{
    public Guid DuplicateId { get; set; }
    public DuplicateResolutionChoice Choice { get; set; }
    public bool RememberChoice { get; set; }
}

public class GlobalSyncStatus
{
    public GlobalSyncState State { get; set; }
    public int SyncingAccountCount { get; set; }
    public DateTime? LastSyncTime { get; set; }
    public int PendingIssuesCount { get; set; }
    public string? ErrorMessage { get; set; }
}
