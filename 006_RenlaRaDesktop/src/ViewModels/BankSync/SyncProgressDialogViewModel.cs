using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// ViewModel for the sync progress dialog showing real-time status.
/// </summary>
public partial class SyncProgressDialogViewModel : ViewModelBase
{
    private readonly ILogger<SyncProgressDialogViewModel>? _logger;

    /// <summary>
    /// Callback invoked when dialog should close.
    /// </summary>
    public Action<int, int, bool>? OnCompleted { get; set; }

    /// <summary>
    /// Created once per dialog and never replaced, so after Cancel the token stays cancelled; a new
    /// sync needs a new view model.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Counts accounts that reached Complete, Error or Skipped through the Set methods; Cancel's
    /// own status changes do not add to it.
    /// </summary>
    private int _completedAccounts;

    [ObservableProperty]
    private string _title = "Syncing with SimpleFin";

    [ObservableProperty]
    private double _progressPercent;

    [ObservableProperty]
    private string _progressText = "Preparing...";

    [ObservableProperty]
    private int _totalDownloaded;

    [ObservableProperty]
    private int _totalSkipped;

    [ObservableProperty]
    private bool _isSyncing = true;

    [ObservableProperty]
    private bool _wasCancelled;

    /// <summary>
    /// ShowConnectingSpinner and IsProgressIndeterminate are derived from this flag, so both must
    /// be re-raised whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowConnectingSpinner))]
    [NotifyPropertyChangedFor(nameof(IsProgressIndeterminate))]
    private bool _isConnecting;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowFetchingSpinner))]
    [NotifyPropertyChangedFor(nameof(IsProgressIndeterminate))]
    private bool _isFetchingFromSimpleFin;

    public SyncProgressDialogViewModel(ILogger<SyncProgressDialogViewModel>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// List of accounts being synced with their individual status.
    /// </summary>
    public ObservableCollection<SyncAccountStatus> Accounts { get; } = [];

    /// <summary>
    /// Whether to show the connecting to SimpleFIN spinner.
    /// </summary>
    public bool ShowConnectingSpinner => IsConnecting && IsSyncing;

    /// <summary>
    /// Whether to show the fetching transactions spinner.
    /// </summary>
    public bool ShowFetchingSpinner => IsFetchingFromSimpleFin && IsSyncing && !IsConnecting;

    /// <summary>
    /// Whether the progress bar should be indeterminate (for connecting and fetching phases).
    /// </summary>
    public bool IsProgressIndeterminate => (IsConnecting || IsFetchingFromSimpleFin) && IsSyncing;

    /// <summary>
    /// Sets the dialog to show "Connecting to SimpleFIN..." state with spinner.
    /// </summary>
    public void SetConnecting()
    {
        // Progress calls may come from a background sync task; bound properties are set on the UI
        // thread, and the post returns before they change.
        Dispatcher.UIThread.Post(() =>
        {
            IsConnecting = true;
            // Connecting takes priority: clearing the fetch flag keeps ShowFetchingSpinner off
            // even if a fetch phase was left set.
            IsFetchingFromSimpleFin = false;
            Title = "Connecting to SimpleFIN";
            ProgressText = "Connecting to SimpleFIN...";
            _logger?.LogDebug("[SyncProgress] Set to connecting state");
        });
    }

    /// <summary>
    /// Transitions from connecting state to normal sync.
    /// </summary>
    public void SetConnected()
    {
        Dispatcher.UIThread.Post(() =>
        {
            IsConnecting = false;
            Title = "Syncing with SimpleFin";
            _logger?.LogDebug("[SyncProgress] Connected, transitioning to account sync");
        });
    }

    /// <summary>
    /// Cancellation token for the sync operation.
    /// </summary>
    public CancellationToken CancellationToken => _cts.Token;

    /// <summary>
    /// Initializes the dialog with accounts to sync.
    /// </summary>
    /// <param name="accountsToSync">List of external account IDs, display names, and internal account IDs to sync.</param>
    public void Initialize(IEnumerable<(string externalId, string displayName, Guid internalId)> accountsToSync)
    {
        // Runs synchronously on the caller's thread, unlike the Set methods, so it must be called
        // from the UI thread before any Set call is posted.
        Accounts.Clear();
        _completedAccounts = 0;

        foreach (var (externalId, displayName, internalId) in accountsToSync)
        {
            Accounts.Add(new SyncAccountStatus
            {
                ExternalAccountId = externalId,
                DisplayName = displayName,
                InternalAccountId = internalId,
                Status = SyncStatus.Pending
            });
        }

        // With a non-empty list this replaces "Preparing..." with "0 of N accounts"; with an empty
        // list ProgressText is left as it was.
        UpdateProgress();
        _logger?.LogDebug("[SyncProgress] Initialized with {Count} accounts", Accounts.Count);
    }

    /// <summary>
    /// Sets the phase to fetching from SimpleFIN API.
    /// </summary>
    public void SetFetchingFromSimpleFin()
    {
        Dispatcher.UIThread.Post(() =>
        {
            IsFetchingFromSimpleFin = true;
            ProgressText = "Fetching transactions from SimpleFIN...";
            _logger?.LogDebug("[SyncProgress] Fetching from SimpleFIN API");
        });
    }

    /// <summary>
    /// Sets the phase to processing accounts.
    /// </summary>
    public void SetProcessingAccounts()
    {
        Dispatcher.UIThread.Post(() =>
        {
            IsFetchingFromSimpleFin = false;
            // Uses Accounts.Count, so the count shown is that of the list given to Initialize,
            // e.g. 1 gives "Processing 1 account...".
            ProgressText = $"Processing {Accounts.Count} account{(Accounts.Count == 1 ? "" : "s")}...";
            _logger?.LogDebug("[SyncProgress] Processing accounts");
        });
    }

    /// <summary>
    /// Marks an account as currently syncing.
    /// </summary>
    public void SetAccountSyncing(string externalAccountId)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Status updates match by external ID; an ID not passed to Initialize is silently
            // ignored, and with duplicate IDs only the first entry is updated.
            var account = Accounts.FirstOrDefault(a => a.ExternalAccountId == externalAccountId);
            if (account != null)
            {
                account.Status = SyncStatus.Syncing;
                account.StatusMessage = "Downloading...";
                _logger?.LogDebug("[SyncProgress] Account {Name} syncing", account.DisplayName);
            }
        });
    }

    /// <summary>
    /// Marks an account as successfully synced.
    /// </summary>
    public void SetAccountComplete(string externalAccountId, int newTransactions, int skippedTransactions)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var account = Accounts.FirstOrDefault(a => a.ExternalAccountId == externalAccountId);
            if (account != null)
            {
                account.Status = SyncStatus.Complete;
                account.NewTransactions = newTransactions;
                account.SkippedTransactions = skippedTransactions;
                account.StatusMessage = newTransactions > 0
                    ? $"{newTransactions} new transaction{(newTransactions == 1 ? "" : "s")}"
                    : "No new transactions";

                // Each call counts once, so reporting the same account twice pushes the completed
                // count, and the percentage, past the real number.
                _completedAccounts++;
                TotalDownloaded += newTransactions;
                TotalSkipped += skippedTransactions;

                UpdateProgress();
                _logger?.LogDebug("[SyncProgress] Account {Name} complete: {New} new, {Skipped} skipped",
                    account.DisplayName, newTransactions, skippedTransactions);
            }
            // Raised even when no account matched, because HasDownloaded and HasSkipped are
            // computed from the totals and have no notification of their own.
            OnPropertyChanged(nameof(HasDownloaded));
            OnPropertyChanged(nameof(HasSkipped));
        });
    }

    /// <summary>
    /// Marks an account as failed.
    /// </summary>
    public void SetAccountError(string externalAccountId, string errorMessage)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var account = Accounts.FirstOrDefault(a => a.ExternalAccountId == externalAccountId);
            if (account != null)
            {
                account.Status = SyncStatus.Error;
                account.StatusMessage = errorMessage;
                // Errors count toward progress so the bar still reaches 100% when some accounts
                // fail.
                _completedAccounts++;

                UpdateProgress();
                _logger?.LogWarning("[SyncProgress] Account {Name} error: {Error}",
                    account.DisplayName, errorMessage);
            }
        });
    }

    /// <summary>
    /// Marks an account as skipped (not synced due to no transactions or other reason).
    /// </summary>
    public void SetAccountSkipped(string externalAccountId, string reason = "Skipped")
    {
        Dispatcher.UIThread.Post(() =>
        {
            var account = Accounts.FirstOrDefault(a => a.ExternalAccountId == externalAccountId);
            if (account != null)
            {
                account.Status = SyncStatus.Skipped;
                account.StatusMessage = reason;
                _completedAccounts++;

                UpdateProgress();
                _logger?.LogDebug("[SyncProgress] Account {Name} skipped: {Reason}",
                    account.DisplayName, reason);
            }
        });
    }

    /// <summary>
    /// Marks the sync as complete.
    /// </summary>
    public void Complete()
    {
        Dispatcher.UIThread.Post(() =>
        {
            // IsComplete and the spinner flags are derived from IsSyncing and must be raised by
            // hand.
            IsSyncing = false;
            OnPropertyChanged(nameof(IsComplete));
            OnPropertyChanged(nameof(ShowConnectingSpinner));
            OnPropertyChanged(nameof(ShowFetchingSpinner));
            OnPropertyChanged(nameof(IsProgressIndeterminate));
            // WasCancelled is set by Cancel before it calls Complete, so the cancelled texts win
            // even if a later posted Complete arrives.
            if (WasCancelled)
            {
                Title = "Sync Cancelled";
                ProgressText = "Sync was cancelled";
            }
            else
            {
                Title = "Sync Complete";
                // E.g. 1 gives "Downloaded 1 transaction" and 0 gives "No new transactions",
                // whatever TotalSkipped is.
                ProgressText = TotalDownloaded > 0
                    ? $"Downloaded {TotalDownloaded} transaction{(TotalDownloaded == 1 ? "" : "s")}"
                    : "No new transactions";
            }

            _logger?.LogInformation("[SyncProgress] Sync complete: {Downloaded} new, {Skipped} skipped, cancelled={Cancelled}",
                TotalDownloaded, TotalSkipped, WasCancelled);
        });
    }

    /// <summary>
    /// Computed values without their own change events; SetAccountComplete raises them after
    /// updating the totals.
    /// </summary>
    public bool HasDownloaded => TotalDownloaded > 0;
    public bool HasSkipped => TotalSkipped > 0;
    public bool IsComplete => !IsSyncing;

    /// <summary>
    /// Updates the overall progress percentage based on completed accounts.
    /// </summary>
    private void UpdateProgress()
    {
        if (Accounts.Count > 0)
        {
            // Example: 2 of 3 accounts done gives 66.67%. The Count check avoids dividing by zero
            // when no accounts were given.
            ProgressPercent = (_completedAccounts / (double)Accounts.Count) * 100.0;
            ProgressText = $"{_completedAccounts} of {Accounts.Count} account{(Accounts.Count == 1 ? "" : "s")}";
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _logger?.LogInformation("[SyncProgress] User cancelled sync");
        WasCancelled = true;
        // Signals the token handed out by CancellationToken; the sync loop must watch it, since
        // this method does not stop running work.
        _cts.Cancel();

        // Mark pending accounts as skipped (cancelled)
        foreach (var account in Accounts.Where(a => a.Status == SyncStatus.Pending))
        {
            // Runs on the command's thread, the UI thread, so account statuses change directly
            // without Dispatcher.Post.
            account.Status = SyncStatus.Skipped;
            account.StatusMessage = "Cancelled";
        }

        // Also mark any syncing accounts as skipped (cancelled)
        foreach (var account in Accounts.Where(a => a.Status == SyncStatus.Syncing))
        {
            // Only accounts Pending or Syncing at this moment are changed; a Set call posted
            // earlier can still overwrite a Cancelled entry.
            account.Status = SyncStatus.Skipped;
            account.StatusMessage = "Cancelled";
        }

        // Mark the sync as complete to update the UI
        Complete();
    }

    [RelayCommand]
    private void Close()
    {
        // Hands the final totals and the cancel flag to the owner, which closes the dialog;
        // without a handler Close does nothing.
        OnCompleted?.Invoke(TotalDownloaded, TotalSkipped, WasCancelled);
    }

    /// <summary>
    /// Disposes the cancellation token source.
    /// </summary>
    public void Dispose()
    {
        // Called by the owner; the class does not implement IDisposable, so nothing disposes it
        // automatically.
        _cts.Dispose();
    }
}
