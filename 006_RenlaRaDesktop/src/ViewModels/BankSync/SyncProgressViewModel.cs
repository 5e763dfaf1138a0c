using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// ViewModel for the sync progress panel (inline, not modal).
/// </summary>
public partial class SyncProgressViewModel : ObservableObject
{
    private CancellationTokenSource? _cancellationTokenSource;

    /// <summary>
    /// Event raised when the user requests cancellation.
    /// </summary>
    public event EventHandler? CancelRequested;

    /// <summary>
    /// Event raised when sync is complete and the panel should auto-dismiss.
    /// </summary>
    public event EventHandler<SyncCompleteEventArgs>? SyncCompleted;

    public SyncProgressViewModel()
    {
    }

    /// <summary>
    /// Gets the observable collection of account progress items.
    /// </summary>
    public ObservableCollection<AccountSyncProgressItem> AccountItems { get; } = [];

    /// <summary>
    /// Whether the progress panel is visible.
    /// </summary>
    [ObservableProperty]
    private bool _isVisible;

    /// <summary>
    /// Current overall progress percentage (0-100).
    /// </summary>
    [ObservableProperty]
    private double _progressPercentage;

    /// <summary>
    /// Status message describing current activity.
    /// </summary>
    [ObservableProperty]
    private string _statusMessage = "Syncing...";

    /// <summary>
    /// Number of accounts completed.
    /// </summary>
    [ObservableProperty]
    private int _completedAccounts;

    /// <summary>
    /// Total number of accounts to sync.
    /// </summary>
    [ObservableProperty]
    private int _totalAccounts;

    /// <summary>
    /// Total number of transactions downloaded so far.
    /// </summary>
    [ObservableProperty]
    private int _totalDownloadedTransactions;

    /// <summary>
    /// Whether cancellation has been requested.
    /// </summary>
    [ObservableProperty]
    private bool _isCancelling;

    /// <summary>
    /// Starts a new sync progress session.
    /// </summary>
    public void StartSync(IEnumerable<string> accountNames)
    {
        // Rows from the previous session are cleared first, because UpdateProgress looks rows up
        // by name and stale rows would otherwise match.
        AccountItems.Clear();
        // Each session gets a new source, so a cancel from an earlier session cannot reach this
        // one. The old source is replaced without being disposed.
        _cancellationTokenSource = new CancellationTokenSource();

        // The names are copied once, so a lazy sequence is enumerated a single time and the count
        // always matches the rows added below.
        var names = accountNames.ToList();
        TotalAccounts = names.Count;
        CompletedAccounts = 0;
        ProgressPercentage = 0;
        TotalDownloadedTransactions = 0;
        StatusMessage = "Starting sync...";
        // The cancelling flag from an earlier session is cleared so the cancel state does not
        // carry over.
        IsCancelling = false;
        IsVisible = true;

        foreach (var name in names)
        {
            AccountItems.Add(new AccountSyncProgressItem
            {
                AccountName = name,
                Status = SyncProgressStatus.Waiting,
                StatusText = "Waiting..."
            });
        }
    }

    /// <summary>
    /// Updates progress for a specific account.
    /// </summary>
    public void UpdateProgress(SyncProgressInfo progress)
    {
        // Find the account item
        var accountItem = AccountItems.FirstOrDefault(a => a.AccountName == progress.AccountName);
        // An update whose account name matches no item still moves the overall counters below;
        // only the per-row fields are skipped. If two accounts share a name, only the first row is
        // ever updated.
        if (accountItem is not null)
        {
            accountItem.Status = progress.Status;
            // A null message from the service falls back to the fixed text for the status, so a
            // row never shows an empty label.
            accountItem.StatusText = progress.StatusMessage ?? GetStatusText(progress.Status);
            accountItem.DownloadedCount = progress.DownloadedTransactions;
        }

        CompletedAccounts = progress.CompletedAccounts;
        ProgressPercentage = progress.ProgressPercentage;
        // Recomputed from every item rather than added to, so repeated reports for the same
        // account replace its count instead of stacking, e.g. items at 12 and 30 give 40 after the
        // first one reaches 22.
        TotalDownloadedTransactions = AccountItems.Sum(a => a.DownloadedCount);

        // The header shows the service's message when it has one, otherwise a generic line naming
        // the account.
        StatusMessage = progress.StatusMessage ?? $"Syncing {progress.AccountName}...";
    }

    /// <summary>
    /// Marks the sync as complete and raises completion event.
    /// </summary>
    public void Complete(IReadOnlyList<SyncResultInfo> results)
    {
        StatusMessage = "Sync complete!";
        ProgressPercentage = 100;

        // Mark all items that have not finished or failed as complete
        foreach (var item in AccountItems.Where(a => a.Status != SyncProgressStatus.Complete && a.Status != SyncProgressStatus.Error))
        {
            item.Status = SyncProgressStatus.Complete;
            item.StatusText = "Complete";
        }

        // The event is raised after the rows are updated, so handlers that read AccountItems see
        // the final states.
        SyncCompleted?.Invoke(this, new SyncCompleteEventArgs(results));
    }

    /// <summary>
    /// Marks the sync as failed with an error message.
    /// </summary>
    public void SetError(string errorMessage)
    {
        StatusMessage = $"Sync failed: {errorMessage}";
        
        // Mark any in-progress items as failed
        foreach (var item in AccountItems.Where(a => a.Status == SyncProgressStatus.Downloading || a.Status == SyncProgressStatus.Processing))
        {
            item.Status = SyncProgressStatus.Error;
            item.StatusText = "Failed";
        }
    }

    /// <summary>
    /// Hides and resets the progress panel.
    /// </summary>
    public void Hide()
    {
        IsVisible = false;
        // Clearing the rows also makes any later UpdateProgress for this session leave the rows
        // alone and touch only the overall counters.
        AccountItems.Clear();
    }

    [RelayCommand]
    private void Cancel()
    {
        IsCancelling = true;
        StatusMessage = "Cancelling...";
        // The token is cancelled before CancelRequested is raised, so handlers already see a
        // cancelled token. Before StartSync there is no source, and only the event fires.
        _cancellationTokenSource?.Cancel();
        CancelRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets the cancellation token for the current sync session.
    /// </summary>
    public CancellationToken GetCancellationToken()
    {
        // Before any session starts this returns a token that can never be cancelled, so callers
        // always get a usable value.
        return _cancellationTokenSource?.Token ?? CancellationToken.None;
    }

    private static string GetStatusText(SyncProgressStatus status) => status switch
    {
        SyncProgressStatus.Waiting => "Waiting...",
        SyncProgressStatus.Downloading => "Downloading...",
        SyncProgressStatus.Processing => "Processing...",
        SyncProgressStatus.Complete => "Complete",
        SyncProgressStatus.Error => "Error",
        _ => "Unknown"
    };
}

/// <summary>
/// Observable item for a single account's sync progress.
/// </summary>
public partial class AccountSyncProgressItem : ObservableObject
{
    /// <summary>
    /// The account name being synced.
    /// </summary>
    [ObservableProperty]
    private string _accountName = string.Empty;

    /// <summary>
    /// Current status of the account sync.
    /// </summary>
    [ObservableProperty]
    private SyncProgressStatus _status;

    /// <summary>
    /// Status text describing the current activity.
    /// </summary>
    [ObservableProperty]
    private string _statusText = string.Empty;

    /// <summary>
    /// Number of transactions downloaded for this account.
    /// </summary>
    [ObservableProperty]
    private int _downloadedCount;

    /// <summary>
    /// Whether this account is currently syncing.
    /// </summary>
    public bool IsSyncing => Status == SyncProgressStatus.Downloading || Status == SyncProgressStatus.Processing;

    /// <summary>
    /// Whether this account has completed.
    /// </summary>
    public bool IsComplete => Status == SyncProgressStatus.Complete;

    /// <summary>
    /// Whether this account sync failed.
    /// </summary>
    public bool HasError => Status == SyncProgressStatus.Error;

    /// <summary>
    /// The derived flags have no backing fields, so they must be announced whenever Status changes
    /// or bound views would show a stale state.
    /// </summary>
    partial void OnStatusChanged(SyncProgressStatus value)
    {
        OnPropertyChanged(nameof(IsSyncing));
        OnPropertyChanged(nameof(IsComplete));
        OnPropertyChanged(nameof(HasError));
    }
}

/// <summary>
/// Event args for sync completion.
/// </summary>
public class SyncCompleteEventArgs(IReadOnlyList<SyncResultInfo> results) : EventArgs
{
    /// <summary>
    /// The sync results for all accounts.
    /// </summary>
    public IReadOnlyList<SyncResultInfo> Results { get; } = results;

    /// <summary>
    /// Total new transactions imported across all accounts.
    /// </summary>
    public int TotalNewTransactions => Results.Sum(r => r.NewTransactions);

    /// <summary>
    /// Total duplicates skipped across all accounts.
    /// </summary>
    public int TotalDuplicates => Results.Sum(r => r.DuplicateTransactions);

    /// <summary>
    /// Whether any accounts had errors.
    /// </summary>
    public bool HasErrors => Results.Any(r => !r.Success);
}
