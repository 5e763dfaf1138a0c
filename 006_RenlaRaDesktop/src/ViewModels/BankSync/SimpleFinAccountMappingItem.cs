using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Represents a single SimpleFIN account that needs to be mapped to an internal account.
/// </summary>
public partial class SimpleFinAccountMappingItem : ObservableObject
{
    /// <summary>
    /// SimpleFIN external account ID.
    /// </summary>
    public string ExternalId { get; set; } = string.Empty;

    /// <summary>
    /// Account name from SimpleFIN/institution.
    /// </summary>
    public string ExternalName { get; set; } = string.Empty;

    /// <summary>
    /// Institution name from SimpleFIN.
    /// </summary>
    public string InstitutionName { get; set; } = string.Empty;

    /// <summary>
    /// Balance from SimpleFIN.
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>
    /// Currency code.
    /// </summary>
    public string Currency { get; set; } = "USD";

    /// <summary>
    /// Balance-date reported by the institution.
    /// </summary>
    public DateTime? BalanceDate { get; set; }

    /// <summary>
    /// Account type from SimpleFIN (checking, savings, etc.).
    /// </summary>
    public string AccountType { get; set; } = string.Empty;

    /// <summary>
    /// Account mask reported by the institution (for example: ****1234).
    /// </summary>
    public string MaskedNumber { get; set; }

    /// <summary>
    /// Available accounts for mapping.
    /// </summary>
    public ObservableCollection<SimpleFinMappingOption> AvailableAccounts { get; set; } = new();

    /// <summary>
    /// Whether the selected account is a cryptocurrency (non-ISO currency).
    /// </summary>
    public bool IsCryptocurrencyAccount { get; set; }

    /// <summary>
    /// Starts as null despite the non-nullable type, so IsCreatingNew and IsSkipping use
    /// null-conditional access and read false until an option is chosen.
    /// </summary>
    [ObservableProperty]
    private SimpleFinMappingOption _selectedAccount = null!;

    /// <summary>
    /// Parent ViewModel reference for updating available options.
    /// </summary>
    internal SimpleFinAccountMappingDialogViewModel? ParentViewModel { get; set; }

    /// <summary>
    /// Indicates if "Create New Account" is selected.
    /// </summary>
    public bool IsCreatingNew => SelectedAccount?.IsCreateNew ?? false;

    /// <summary>
    /// Indicates if "Skip Account" is selected.
    /// </summary>
    public bool IsSkipping => SelectedAccount?.IsSkip ?? false;

    /// <summary>
    /// Name for new account if creating new.
    /// </summary>
    [ObservableProperty]
    private string _newAccountName = string.Empty;

    /// <summary>
    /// Account type for new account if creating new.
    /// </summary>
    [ObservableProperty]
    private string _selectedAccountType = "Checking";

    /// <summary>
    /// Available account types for new accounts.
    /// </summary>
    public static IReadOnlyList<string> AccountTypeOptions { get; } = new[]
    {
        "Checking", "Savings", "CreditCard", "Cash", "MoneyMarket",
        "Brokerage", "Mortgage", "AutoLoan", "StudentLoan", "PersonalLoan",
        "LineOfCredit", "HELOC", "OtherAsset"
    };

    /// <summary>
    /// Match confidence percentage (0-100) when auto-matched.
    /// </summary>
    public int MatchConfidencePercent { get; set; }

    /// <summary>
    /// Name of the best matched account (for non-match display).
    /// </summary>
    public string? BestMatchedAccountName { get; set; }

    /// <summary>
    /// Human readable match result message for auto-match feedback.
    /// </summary>
    public string MatchResultMessage { get; set; } = string.Empty;

    /// <summary>
    /// Whether there is a match result message to display.
    /// </summary>
    public bool HasMatchResult => !string.IsNullOrEmpty(MatchResultMessage);

    /// <summary>
    /// Whether auto-match could not find a match (for showing the "no match" badge).
    /// </summary>
    public bool HasNonMatchResult => HasMatchResult && !WasAutoMatched;

    /// <summary>
    /// Indicates if the auto-match was successful for this account.
    /// </summary>
    public bool WasAutoMatched { get; set; }

    /// <summary>
    /// Called when SelectedAccount changes - notifies parent to update available options.
    /// </summary>
    partial void OnSelectedAccountChanged(SimpleFinMappingOption value)
    {
        // These are computed from SelectedAccount and raise no change of their own, so bindings
        // must be told here or they keep the old option's state.
        OnPropertyChanged(nameof(IsCreatingNew));
        OnPropertyChanged(nameof(IsSkipping));
        // Only update available accounts when user manually changes selection, not during restore
        if (!_isRestoringSelection)
        {
            // The parent recomputes options across all items; a restore that fired this for every
            // item in turn would rebuild the lists once per item, each time mid-restore.
            ParentViewModel?.UpdateAvailableAccounts();
        }
    }

    /// <summary>
    /// Restores selection without triggering UpdateAvailableAccounts.
    /// Used for auto-restoring selection when user navigates back.
    /// </summary>
    internal void SetSelectedAccountWithoutNotify(SimpleFinMappingOption value)
    {
        // The flag must be set before the assignment, because the generated setter calls
        // OnSelectedAccountChanged synchronously inside it.
        _isRestoringSelection = true;
        try
        {
            SelectedAccount = value;
        }
        finally
        {
            // Cleared in finally so a throwing change handler cannot leave the item permanently
            // deaf to later user selections.
            _isRestoringSelection = false;
        }
    }

    /// <summary>
    /// Only true for the span of SetSelectedAccountWithoutNotify; all other assignments count as
    /// user changes.
    /// </summary>
    private bool _isRestoringSelection;
}
