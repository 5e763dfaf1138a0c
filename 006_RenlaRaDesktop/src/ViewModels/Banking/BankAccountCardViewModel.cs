/*
 * Backs one bank account card. Account data arrives through init-only properties set when the card
 * is built, and the view reads strings and flags computed from them: currency displays, the
 * bank-versus-cleared difference, a short type code and a relative last-sync time. Only
 * PendingCount, SyncStatus and IsSelected change afterwards. Changes to PendingCount and
 * SyncStatus also raise notifications for the properties derived from them, through attributes and
 * the OnSyncStatusChanged hook. Init-only values raise no notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// None and Warning both fall through to the link-based tooltip, and neither sets IsSyncing or
/// HasSyncError.
/// </summary>
public enum AccountSyncStatus
{
    None,
    Syncing,
    Success,
    Warning,
    Error
}

public partial class BankAccountCardViewModel : ObservableObject
{
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public string AccountMask { get; init; } = string.Empty;
    public string AccountType { get; init; } = "Checking";
    public string UsageType { get; init; } = "Personal";
    public bool IncludeInNetWorth { get; init; } = true;
    public decimal BankBalance { get; init; }
    public decimal CalculatedBalance { get; init; }
    public decimal ClearedBalance { get; init; }
    public decimal PendingBalance { get; init; }
    public DateTime? LastSyncDate { get; init; }
    public bool HasBrokenLink { get; init; }
    public bool IsLinkedToSimpleFin { get; init; }

    /// <summary>
    /// The attributes re-raise change notifications for the two pending properties computed from
    /// this count, which would otherwise stay stale in the view.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingCountDisplay))]
    [NotifyPropertyChangedFor(nameof(HasPendingTransactions))]
    private int _pendingCount;

    [ObservableProperty]
    private AccountSyncStatus _syncStatus;

    [ObservableProperty]
    private bool _isSelected;

    // Balance display properties
    public string BankBalanceDisplay => BankBalance.ToString("C2");
    public string CalculatedBalanceDisplay => CalculatedBalance.ToString("C2");
    public string ClearedBalanceDisplay => ClearedBalance.ToString("C2");
    public string PendingBalanceDisplay => PendingBalance.ToString("C2");

    // Balance difference for reconciliation status
    public decimal BalanceDifference => BankBalance - ClearedBalance;
    public string BalanceDifferenceDisplay => BalanceDifference.ToString("C2");
    /// <summary>
    /// The one-cent threshold is exclusive: a difference of exactly 0.01 counts as matched, while
    /// 0.02 or -0.02 is a discrepancy. The positive and negative checks below use the same bound,
    /// so exactly one of them is true whenever this flag is.
    /// </summary>
    public bool HasBalanceDiscrepancy => Math.Abs(BankBalance - ClearedBalance) > 0.01m;
    public bool IsDifferencePositive => BalanceDifference > 0.01m;
    public bool IsDifferenceNegative => BalanceDifference < -0.01m;
    public bool HasBankBalance { get; init; }

    // Derived properties
    public string PendingCountDisplay => PendingCount == 1 ? "1 to review" : $"{PendingCount} to review";
    public bool HasPendingTransactions => PendingCount > 0;

    public string LastSyncDisplay
    {
        get
        {
            if (LastSyncDate == null)
                return "Never synced";

            return GetRelativeTime(LastSyncDate.Value);
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Unknown types take their first three characters
    /// upper-cased, so "Brokerage" gives "BRO" and "checking" gives "CHE". Types of three or fewer
    /// characters are upper-cased whole.
    /// </summary>
    public string AccountTypeShort => AccountType switch
    {
        "Checking" => "CHK",
        "Savings" => "SAV",
        "Credit Card" or "CreditCard" => "CC",
        "Investment" => "INV",
        "Loan" => "LOAN",
        _ => AccountType.Length > 3 ? AccountType[..3].ToUpper() : AccountType.ToUpper()
    };

    /// <summary>
    /// True if this is a credit liability account (credit card or loan).
    /// </summary>
    public bool IsCreditAccount => AccountType is "Credit Card" or "CreditCard" or "Loan";

    /// <summary>
    /// Prefixes four bullet characters to the mask; a null or empty mask gives an empty string.
    /// </summary>
    public string MaskDisplay => !string.IsNullOrEmpty(AccountMask) ? "••••" + AccountMask : "";

    public string? InstitutionName { get; init; }
    public string? Notes { get; init; }
    public bool NegateStatementAmounts { get; init; }

    public bool HasInstitution => !string.IsNullOrEmpty(InstitutionName);
    public bool HasNotes => !string.IsNullOrEmpty(Notes);

    public string UsageTypeDisplay => UsageType switch
    {
        "Personal" => "Personal",
        "Business" => "Business",
        "Both" => "Personal & Business",
        _ => UsageType
    };

    public bool IsSyncing => SyncStatus == AccountSyncStatus.Syncing;
    public bool HasSyncError => SyncStatus == AccountSyncStatus.Error;
    /// <summary>
    /// Needs both flags; a broken link on an account not linked to SimpleFin shows no warning.
    /// </summary>
    public bool ShowBrokenLinkWarning => HasBrokenLink && IsLinkedToSimpleFin;

    public string BrokenLinkTooltip => "This account no longer exists in SimpleFin. Click Update to resolve.";

    public string SyncStatusTooltip => SyncStatus switch
    {
        AccountSyncStatus.Syncing => "Syncing...",
        AccountSyncStatus.Error => "Last sync failed",
        AccountSyncStatus.Success => "Synced successfully",
        _ => IsLinkedToSimpleFin ? "Linked to SimpleFin" : "Not linked"
    };

    /// <summary>
    /// Compares against local DateTime.Now, so a future time gives a negative difference and shows
    /// "Just now". Each bucket truncates, so 90 minutes gives "1h ago". At seven days or more, only
    /// the month and day are shown, without the year.
    /// </summary>
    private static string GetRelativeTime(DateTime dateTime)
    {
        var diff = DateTime.Now - dateTime;

        if (diff.TotalMinutes < 1) return "Just now";
        if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalHours < 24) return $"{(int)diff.TotalHours}h ago";
        if (diff.TotalDays < 7) return $"{(int)diff.TotalDays}d ago";

        return dateTime.ToString("MMM d");
    }

    /// <summary>
    /// Runs after SyncStatus changes. IsSyncing, HasSyncError and SyncStatusTooltip are computed
    /// from it and would not refresh in the view without these calls.
    /// </summary>
    partial void OnSyncStatusChanged(AccountSyncStatus value)
    {
        OnPropertyChanged(nameof(IsSyncing));
        OnPropertyChanged(nameof(HasSyncError));
        OnPropertyChanged(nameof(SyncStatusTooltip));
    }
}
