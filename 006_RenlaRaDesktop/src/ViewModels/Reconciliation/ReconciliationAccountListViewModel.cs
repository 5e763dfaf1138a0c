using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// A group of accounts shown for reconciliation, with a collapsible group header.
/// </summary>
public partial class ReconciliationAccountGroupViewModel : ObservableObject
{
    public string DisplayName { get; set; } = string.Empty;

    public ObservableCollection<ReconciliationAccountViewModel> Accounts { get; set; } = new();

    /// <summary>
    /// Computed from Accounts without change notification, so a binding to it is read once; adding
    /// or removing accounts later won't update it unless the bound view re-reads the property.
    /// </summary>
    public bool HasAccounts => Accounts.Count > 0;
    public int AccountCount => Accounts.Count;

    [ObservableProperty]
    private bool _isExpanded = true;
}

public class ReconciliationAccountViewModel : ObservableObject
{
    public Guid AccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public string InstitutionName { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = "USD";
    public decimal CurrentBalance { get; set; }
    /// <summary>
    /// Formats the magnitude and prefixes "-" itself, so a negative balance always shows as
    /// "-$12.50" whatever the culture's negative-currency pattern (which may use parentheses). Uses
    /// the current culture's symbol, not CurrencyCode.
    /// </summary>
    public string CurrentBalanceText => CurrentBalance >= 0
        ? CurrentBalance.ToString("C2")
        : "-" + Math.Abs(CurrentBalance).ToString("C2");

    // Last reconciliation info
    public DateOnly? LastReconciliationDate { get; set; }
    public decimal? LastReconciliationBalance { get; set; }

    /// <summary>
    /// The date of the newest transaction reconciled against this account.
    /// </summary>
    public DateOnly? LatestReconciledTransactionDate { get; set; }

    /// <summary>
    /// With no date the text is "-", which matches LastBalanceText.
    /// </summary>
    public string LastReconciledTransactionText => LatestReconciledTransactionDate.HasValue
        ? $"{LatestReconciledTransactionDate:MMM d, yyyy}"
        : "-";

    // Reconciliation status
    public bool HasInProgressReconciliation { get; set; }
    public Guid? InProgressReconciliationId { get; set; }

    // Set when the account has never been reconciled.
    public bool NeverReconciled { get; set; }

    // Recurring cadence -- drives the "Due/Overdue" badge. DueStatusText combines both so the
    // badge text is derived in one place.
    public bool IsDueForReconciliation { get; set; }
    public bool IsOverdue { get; set; }

    /// <summary>
    /// Next expected statement-close date per the account's reconciliation cadence — shown as a
    /// secondary hint when the account is neither due nor overdue.
    /// </summary>
    public DateOnly? NextDueDate { get; set; }

    /// <summary>
    /// Overdue wins over due, so when both flags are set the badge reads "Overdue — was due Mar 5".
    /// With neither flag set and no NextDueDate the text is empty, not a placeholder.
    /// </summary>
    public string DueStatusText => IsOverdue
        ? $"Overdue — was due {NextDueDate:MMM d}"
        : IsDueForReconciliation
            ? "Due for reconciliation"
            : NextDueDate.HasValue ? $"Next: {NextDueDate:MMM d}" : string.Empty;

    /// <summary>
    /// True when the account is due but not yet overdue.
    /// </summary>
    public bool IsDueButNotOverdue => IsDueForReconciliation && !IsOverdue;

    /// <summary>
    /// Whether to show the "Due" / "Overdue" badge at all.
    /// </summary>
    public bool ShowDueStatus => IsDueForReconciliation || IsOverdue;

    /// <summary>
    /// In-progress takes precedence over never-reconciled. If neither flag is set and
    /// LastReconciliationDate is null, the interpolation yields an empty string.
    /// </summary>
    public string LastReconciliationText => HasInProgressReconciliation
        ? "In Progress"
        : NeverReconciled
            ? "Never reconciled"
            : $"{LastReconciliationDate:MMM d, yyyy}";

    public string LastBalanceText => LastReconciliationBalance.HasValue
        ? LastReconciliationBalance.Value.ToString("C2")
        : "-";

    /// <summary>
    /// Unrecognised or empty account types fall back to the same icon as Checking.
    /// </summary>
    public string AccountIcon => AccountType switch
    {
        "Checking" => "Wallet",
        "Savings" => "PiggyBank",
        "CreditCard" => "PaymentCard",
        "Cash" => "Money",
        "Investment" => "DataTrending",
        _ => "Wallet"
    };
}
