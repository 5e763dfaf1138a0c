using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Option for linking to an existing account
/// </summary>
public partial class ExistingAccountOption
{
    /// <summary>
    /// Null marks an entry that stands for no existing account; DiscoveredAccountViewModel treats
    /// choosing it as creating a new account.
    /// </summary>
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Type { get; set; }
    public decimal Balance { get; set; }

    /// <summary>
    /// Shown as the item's text where a control falls back to ToString.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// Account sync status for progress tracking
/// </summary>
public partial class AccountSyncStatusViewModel : ObservableObject
{
    public string AccountName { get; set; } = string.Empty;
    [ObservableProperty]
    private AccountSyncProgress _status;
    [ObservableProperty]
    private int _transactionCount;
}

/// <summary>
/// Individual account sync result
/// </summary>
public class SyncResultViewModel
{
    public string AccountName { get; set; } = string.Empty;
    public int TransactionCount { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}
