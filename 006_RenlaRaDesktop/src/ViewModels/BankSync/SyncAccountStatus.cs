using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Sync status of a single account, with UI binding properties.
/// </summary>
public partial class SyncAccountStatus : ObservableObject
{
    /// <summary>
    /// The internal account ID.
    /// </summary>
    public Guid InternalAccountId { get; set; }

    /// <summary>
    /// The external account ID (for disambiguation).
    /// </summary>
    public string ExternalAccountId { get; set; } = string.Empty;

    /// <summary>
    /// The display name of the account.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Current sync status.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPending))]
    [NotifyPropertyChangedFor(nameof(IsSyncing))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    [NotifyPropertyChangedFor(nameof(IsError))]
    [NotifyPropertyChangedFor(nameof(IsSkipped))]
    private SyncStatus _status;

    /// <summary>
    /// Status message describing the current state.
    /// </summary>
    [ObservableProperty]
    private string _statusMessage = "Pending";

    /// <summary>
    /// Number of new transactions synced.
    /// </summary>
    [ObservableProperty]
    private int _newTransactions;

    /// <summary>
    /// Number of transactions skipped.
    /// </summary>
    [ObservableProperty]
    private int _skippedTransactions;

    /// <summary>
    /// Gets whether the sync is pending.
    /// </summary>
    public bool IsPending => Status == SyncStatus.Pending;

    /// <summary>
    /// Gets whether the sync is currently running.
    /// </summary>
    public bool IsSyncing => Status == SyncStatus.Syncing;

    /// <summary>
    /// Gets whether the sync completed successfully.
    /// </summary>
    public bool IsComplete => Status == SyncStatus.Complete;

    /// <summary>
    /// Gets whether the sync failed.
    /// </summary>
    public bool IsError => Status == SyncStatus.Error;

    /// <summary>
    /// Gets whether the sync was skipped (not linked).
    /// </summary>
    public bool IsSkipped => Status == SyncStatus.Skipped;
}
