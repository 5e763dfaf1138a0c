/*
 * Loads the user's bank connections from the sync service and holds them in two parallel lists:
 * cards that raise sync, disconnect and token-refresh events, and simpler wrappers bound to
 * commands. It also drives several dialog objects: the setup wizard, sync progress, sync results,
 * disconnect confirmation and duplicate review. A sync passes an IProgress callback to the
 * service, and that callback updates both the progress dialog and the per-account rows on each
 * card. The progress dialog's SyncCompleted event then swaps in the results dialog. Because
 * IsAnyDialogOpen is computed from several objects, every step that opens or closes a dialog
 * raises its change notification by hand.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Desktop.Services;
using ApiSyncSettings = RenlaRa.Application.Banking.Services.SyncSettings;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// ViewModel for the Bank Connections screen.
/// </summary>
public partial class BankConnectionsViewModel : ViewModelBase
{
    /// <summary>
    /// Every connection, sync, setting and status value shown on this screen is read from or
    /// written to this service.
    /// </summary>
    private readonly IBankSyncService _bankSyncService;
    /// <summary>
    /// Optional. While it is null, OpenWizard and OpenReauthWizard return without opening anything,
    /// so no connection can be added or reauthorised.
    /// </summary>
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    private readonly IScopedMediator _scopedMediator;

    /// <summary>
    /// Recomputed as ConnectionCards.Count &gt; 0 after each load and each removal.
    /// </summary>
    [ObservableProperty]
    private bool _hasConnections;

    [ObservableProperty]
    private bool _isWizardOpen;

    /// <summary>
    /// A new wizard is built each time one opens. It is null while closed, and CloseWizard detaches
    /// its event handlers before clearing it.
    /// </summary>
    [ObservableProperty]
    private BankSetupWizardViewModel? _wizardViewModel;

    /// <summary>
    /// Whether any dialog overlay is open (wizard, sync progress, sync results, duplicate review, disconnect confirm).
    /// </summary>
    public bool IsAnyDialogOpen =>
        IsWizardOpen ||
        SyncProgress.IsVisible ||
        SyncResults.IsVisible ||
        DuplicateReviewDialog != null ||
        DisconnectDialog.IsVisible;

    /// <summary>
    /// Relative text such as "5 minutes ago", built by UpdateLastSyncText.
    /// </summary>
    [ObservableProperty]
    private string? _lastSyncText;

    /// <summary>
    /// Guards only SyncAllConnectionsAsync. A single-connection sync checks the card's own
    /// IsSyncing instead.
    /// </summary>
    [ObservableProperty]
    private bool _isSyncing;

    /// <summary>
    /// Connection cards for the simplified UI.
    /// </summary>
    public ObservableCollection<ConnectionCardViewModel> ConnectionCards { get; } = [];

    /// <summary>
    /// Connections for UI binding (legacy).
    /// </summary>
    public ObservableCollection<BankConnectionViewModel> Connections { get; } = [];

    /// <summary>
    /// Progress dialog state.
    /// </summary>
    [ObservableProperty]
    private SyncProgressViewModel _syncProgress = new();

    /// <summary>
    /// Results dialog state.
    /// </summary>
    [ObservableProperty]
    private SyncResultsViewModel _syncResults = new();

    /// <summary>
    /// Disconnect confirmation dialog state.
    /// </summary>
    [ObservableProperty]
    private DisconnectDialogViewModel _disconnectDialog = new();

    /// <summary>
    /// Null means the review dialog is closed; IsAnyDialogOpen tests for null rather than a
    /// visibility flag.
    /// </summary>
    [ObservableProperty]
    private DuplicateReviewDialogViewModel? _duplicateReviewDialog;

    /// <summary>
    /// Whether background auto-sync is enabled.
    /// </summary>
    [ObservableProperty]
    private bool _autoSyncEnabled = true;

    /// <summary>
    /// Selected auto-sync frequency.
    /// </summary>
    [ObservableProperty]
    private SyncFrequency _selectedSyncFrequency = SyncFrequency.Every4Hours;

    /// <summary>
    /// Available sync frequency options.
    /// </summary>
    public SyncFrequency[] SyncFrequencyOptions { get; } = Enum.GetValues<SyncFrequency>();

    /// <summary>
    /// Global sync status (last sync, next sync).
    /// </summary>
    [ObservableProperty]
    private GlobalSyncStatus _globalStatus = new();

    /// <summary>
    /// Both loads are started without being awaited, so the constructor returns before connections
    /// or settings arrive.
    /// </summary>
    public BankConnectionsViewModel(
        IBankSyncService bankSyncService,
        IScopedMediator scopedMediator,
        IBankConnectionFactory? bankConnectionFactory = null)
    {
        _bankSyncService = bankSyncService;
        _scopedMediator = scopedMediator;
        _bankConnectionFactory = bankConnectionFactory;

        // Wire up dialog events
        DisconnectDialog.Confirmed += OnDisconnectConfirmed;
        // Subscribed once here, because these dialog objects are created with the view model and
        // no later code replaces them.
        SyncProgress.SyncCompleted += OnSyncCompleted;
        SyncResults.ReviewDuplicatesRequested += OnReviewDuplicatesRequested;

        // Load connections on startup
        _ = LoadConnectionsAsync();

        // Load sync settings
        _ = LoadSyncSettingsAsync();
    }

    /// <summary>
    /// Each connection yields one card and one legacy wrapper, built from the same connection
    /// object; later code pairs them by Id.
    /// </summary>
    private async Task LoadConnectionsAsync()
    {
        IsLoading = true;
        try
        {
            // If this call throws, both lists keep their previous contents and only the error text
            // changes.
            var connections = await _bankSyncService.GetConnectionsAsync();

            // Clearing first stops a reload, such as the one after the wizard completes, from
            // duplicating entries.
            ConnectionCards.Clear();
            Connections.Clear();

            foreach (var conn in connections)
            {
                var card = new ConnectionCardViewModel(conn);
                card.SyncRequested += OnConnectionSyncRequested;
                card.DisconnectRequested += OnConnectionDisconnectRequested;
                card.RefreshTokenRequested += OnConnectionRefreshTokenRequested;
                ConnectionCards.Add(card);

                Connections.Add(new BankConnectionViewModel(conn));
            }

            HasConnections = ConnectionCards.Count > 0;

            UpdateLastSyncText();
            UpdateGlobalStatus();
        }
        catch (Exception ex)
        {
            // IsLoading is still reset by the finally block below.
            SetError($"Failed to load connections: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reads settings synchronously. On failure the field defaults stay in place: auto-sync on,
    /// every 4 hours.
    /// </summary>
    private async Task LoadSyncSettingsAsync()
    {
        try
        {
            // These assignments run the OnChanged partial methods whenever a loaded value differs
            // from the current one, so loading can itself trigger a save.
            var settings = _bankSyncService.GetSyncSettings();
            AutoSyncEnabled = settings.AutoSyncEnabled;
            SelectedSyncFrequency = settings.Frequency;
        }
        catch
        {
            // Use defaults if loading fails
        }
    }

    /// <summary>
    /// Sends both values together, so changing either setting persists the current pair. If the
    /// save fails, the UI keeps the new value anyway.
    /// </summary>
    private async Task SaveSyncSettingsAsync()
    {
        try
        {
            await _bankSyncService.UpdateSyncSettingsAsync(new ApiSyncSettings
            {
                AutoSyncEnabled = AutoSyncEnabled,
                Frequency = SelectedSyncFrequency
            });
        }
        catch
        {
            // Settings save failed silently
        }
    }

    /// <summary>
    /// Fire-and-forget: the setter returns before the save finishes.
    /// </summary>
    partial void OnAutoSyncEnabledChanged(bool value) => _ = SaveSyncSettingsAsync();
    partial void OnSelectedSyncFrequencyChanged(SyncFrequency value) => _ = SaveSyncSettingsAsync();

    /// <summary>
    /// Events whose sender is not a card are ignored.
    /// </summary>
    private void OnConnectionSyncRequested(object? sender, EventArgs e)
    {
        if (sender is ConnectionCardViewModel card)
        {
            _ = SyncSingleConnectionAsync(card);
        }
    }

    private void OnConnectionDisconnectRequested(object? sender, EventArgs e)
    {
        if (sender is ConnectionCardViewModel card)
        {
            // The card's Id is passed so the dialog's Confirmed event can hand it back to
            // OnDisconnectConfirmed.
            DisconnectDialog.Show(card.Id, card.InstitutionName);
            // IsAnyDialogOpen is a computed property with no automatic notification, so it is
            // raised here.
            OnPropertyChanged(nameof(IsAnyDialogOpen));
        }
    }

    private void OnConnectionRefreshTokenRequested(object? sender, EventArgs e)
    {
        if (sender is ConnectionCardViewModel card)
        {
            OpenReauthWizard(card.Id, card.InstitutionName);
        }
    }

    /// <summary>
    /// Builds the same wizard as OpenWizard but in reauth mode, targeting an existing connection by
    /// Id.
    /// </summary>
    private void OpenReauthWizard(Guid connectionId, string institutionName)
    {
        if (_bankConnectionFactory == null) return;

        WizardViewModel = new BankSetupWizardViewModel(_bankSyncService, _bankConnectionFactory, _scopedMediator)
        {
            IsReauthMode = true,
            ReauthConnectionId = connectionId
        };
        WizardViewModel.WizardCompleted += OnWizardCompleted;
        WizardViewModel.WizardCancelled += OnWizardCancelled;
        IsWizardOpen = true;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// This is an async void event handler, so every exception is caught inside it; one that
    /// escaped could not be observed by the caller.
    /// </summary>
    private async void OnDisconnectConfirmed(object? sender, Guid connectionId)
    {
        try
        {
            // The service removal runs first. If it throws, neither list changes.
            await _bankSyncService.RemoveConnectionAsync(connectionId);

            var card = ConnectionCards.FirstOrDefault(c => c.Id == connectionId);
            if (card != null)
            {
                // Detaching the handlers means the removed card keeps no reference back to this
                // view model.
                card.SyncRequested -= OnConnectionSyncRequested;
                card.DisconnectRequested -= OnConnectionDisconnectRequested;
                card.RefreshTokenRequested -= OnConnectionRefreshTokenRequested;
                ConnectionCards.Remove(card);
            }

            // The legacy list is searched separately, since it may not hold an entry with this Id.
            var legacy = Connections.FirstOrDefault(c => c.Id == connectionId);
            if (legacy != null) Connections.Remove(legacy);

            HasConnections = ConnectionCards.Count > 0;
            UpdateGlobalStatus();
        }
        catch (Exception ex)
        {
            SetError($"Failed to disconnect: {ex.Message}");
        }
        finally
        {
            // Raised on success and failure alike, because the disconnect dialog may have changed
            // its own visibility.
            OnPropertyChanged(nameof(IsAnyDialogOpen));
        }
    }

    /// <summary>
    /// Waits 500 ms so the finished progress state stays visible briefly, then hides it and shows
    /// the results dialog.
    /// </summary>
    private async void OnSyncCompleted(object? sender, SyncCompleteEventArgs e)
    {
        // Show brief completion state for 500ms then hide
        await Task.Delay(500);

        SyncProgress.Hide();
        SyncResults.ShowResults(e.Results);
        UpdateLastSyncText();
        UpdateGlobalStatus();
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    private void OnReviewDuplicatesRequested(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Each opening builds a new wizard and subscribes to its completion and cancellation events.
    /// </summary>
    [RelayCommand]
    private void OpenWizard()
    {
        if (_bankConnectionFactory == null)
        {
            return;
        }

        WizardViewModel = new BankSetupWizardViewModel(_bankSyncService, _bankConnectionFactory, _scopedMediator);
        WizardViewModel.WizardCompleted += OnWizardCompleted;
        WizardViewModel.WizardCancelled += OnWizardCancelled;
        IsWizardOpen = true;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// The wizard closes before the reload so the overlay disappears while connections are fetched
    /// again.
    /// </summary>
    private async void OnWizardCompleted(object? sender, EventArgs e)
    {
        CloseWizard();
        await LoadConnectionsAsync();
    }

    private void OnWizardCancelled(object? sender, EventArgs e)
    {
        CloseWizard();
    }

    /// <summary>
    /// Used by both wizard events and by a bound command. It is safe to call when no wizard is
    /// open.
    /// </summary>
    [RelayCommand]
    private void CloseWizard()
    {
        if (WizardViewModel != null)
        {
            WizardViewModel.WizardCompleted -= OnWizardCompleted;
            WizardViewModel.WizardCancelled -= OnWizardCancelled;
        }
        WizardViewModel = null;
        IsWizardOpen = false;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Syncs every connection in one service call, feeding the shared progress dialog and every
    /// card.
    /// </summary>
    [RelayCommand]
    private async Task SyncAllConnectionsAsync()
    {
        // Returns at once if a sync-all is already running or there are no cards.
        if (IsSyncing || ConnectionCards.Count == 0) return;

        IsSyncing = true;
        ClearError();

        // Initialize progress dialog with all accounts
        var allAccountNames = ConnectionCards
            .SelectMany(c => c.LinkedAccounts.Where(a => a.IsEnabled).Select(a => a.Name))
            .ToList();
        // Seeds the dialog with the enabled account names of every card. For example, two cards
        // with 2 and 1 enabled accounts give 3 names.
        SyncProgress.StartSync(allAccountNames);
        OnPropertyChanged(nameof(IsAnyDialogOpen));

        try
        {
            foreach (var card in ConnectionCards)
            {
                card.IsSyncing = true;
            }

            // Progress<T> runs this callback on the synchronization context captured when it was
            // created, here the caller's, rather than on the service's thread.
            var progress = new Progress<SyncProgressInfo>(info =>
            {
                SyncProgress.UpdateProgress(info);

                // Updates are matched by connection Id, then by account name. An unknown name is
                // ignored, and if two accounts share a name only the first one is updated.
                var matchingCard = ConnectionCards.FirstOrDefault(c => c.Id == info.ConnectionId);
                if (matchingCard != null)
                {
                    var matchingAccount = matchingCard.LinkedAccounts.FirstOrDefault(a => a.Name == info.AccountName);
                    if (matchingAccount != null)
                    {
                        matchingAccount.SyncProgress = info.Status;
                        matchingAccount.NewTransactionsCount = info.DownloadedTransactions;
                    }
                }
            });

            var results = await _bankSyncService.SyncAllConnectionsAsync(progress);

            // A result whose ConnectionId matches no card is skipped.
            foreach (var result in results)
            {
                var card = ConnectionCards.FirstOrDefault(c => c.Id == result.ConnectionId);
                if (card != null)
                {
                    card.IsSyncing = false;
                    if (result.Success)
                    {
                        card.UpdateAfterSync(result.NewTransactions);
                    }
                    else
                    {
                        // Falls back to generic text when the service gives no message.
                        card.SetSyncError(result.ErrorMessage ?? "Unknown error");
                    }
                }
            }

            SyncProgress.Complete(results);
        }
        catch (Exception ex)
        {
            SetError($"Sync failed: {ex.Message}");
            SyncProgress.SetError(ex.Message);
            // On an exception, the error is shown in three places: the screen's error text, the
            // progress dialog and the results dialog.
            SyncResults.ShowError(ex.Message);
        }
        finally
        {
            // Reset for every card, covering cards absent from the results and the exception path.
            IsSyncing = false;
            foreach (var card in ConnectionCards)
            {
                card.IsSyncing = false;
            }
        }
    }

    /// <summary>
    /// Guarded only by the card's own flag, not by the global IsSyncing.
    /// </summary>
    private async Task SyncSingleConnectionAsync(ConnectionCardViewModel connection)
    {
        if (connection.IsSyncing) return;

        connection.IsSyncing = true;
        ClearError();

        // Passes a lazy query, so it is evaluated against the card's accounts whenever StartSync
        // enumerates it.
        var accountNames = connection.LinkedAccounts.Where(a => a.IsEnabled).Select(a => a.Name);
        SyncProgress.StartSync(accountNames);
        OnPropertyChanged(nameof(IsAnyDialogOpen));

        try
        {
            var progress = new Progress<SyncProgressInfo>(info =>
            {
                SyncProgress.UpdateProgress(info);

                // Matches only within this card, by account name.
                var matchingAccount = connection.LinkedAccounts.FirstOrDefault(a => a.Name == info.AccountName);
                if (matchingAccount != null)
                {
                    matchingAccount.SyncProgress = info.Status;
                    matchingAccount.NewTransactionsCount = info.DownloadedTransactions;
                }
            });

            var result = await _bankSyncService.SyncConnectionAsync(connection.Id, progress);

            if (result.Success)
            {
                connection.UpdateAfterSync(result.NewTransactions);
            }
            else
            {
                connection.SetSyncError(result.ErrorMessage ?? "Unknown error");
            }

            // The single result is wrapped in a one-element collection to fit the same Complete
            // call used by sync-all.
            SyncProgress.Complete([result]);
            UpdateLastSyncText();
            UpdateGlobalStatus();
        }
        catch (Exception ex)
        {
            // Unlike sync-all, a failure here is reported on the card and the progress dialog
            // only, not in the screen's error text or the results dialog.
            connection.SetSyncError(ex.Message);
            SyncProgress.SetError(ex.Message);
        }
        finally
        {
            connection.IsSyncing = false;
        }
    }

    /// <summary>
    /// Routes a legacy-list item to the card with the same Id. If no such card exists, nothing
    /// happens.
    /// </summary>
    [RelayCommand]
    private async Task SyncConnectionAsync(BankConnectionViewModel connection)
    {
        var card = ConnectionCards.FirstOrDefault(c => c.Id == connection.Id);
        if (card != null)
        {
            await SyncSingleConnectionAsync(card);
        }
    }

    /// <summary>
    /// Removes the connection from the service, then from both lists. If the service call throws,
    /// the lists stay unchanged.
    /// </summary>
    [RelayCommand]
    private async Task RemoveConnectionAsync(BankConnectionViewModel connection)
    {
        try
        {
            await _bankSyncService.RemoveConnectionAsync(connection.Id);
            Connections.Remove(connection);

            var card = ConnectionCards.FirstOrDefault(c => c.Id == connection.Id);
            if (card != null)
            {
                ConnectionCards.Remove(card);
            }

            HasConnections = ConnectionCards.Count > 0;
            UpdateGlobalStatus();
        }
        catch (Exception ex)
        {
            SetError($"Failed to remove connection: {ex.Message}");
        }
    }

    /// <summary>
    /// Opens the SimpleFIN site in the default browser through the shell. Any failure to launch is
    /// ignored.
    /// </summary>
    [RelayCommand]
    private void OpenSimpleFINWebsite()
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://beta-bridge.simplefin.org/",
                UseShellExecute = true
            });
        }
        catch
        {
            // Silently fail if browser can't be opened
        }
    }

    /// <summary>
    /// Hides the results dialog and refreshes IsAnyDialogOpen.
    /// </summary>
    [RelayCommand]
    private void CloseSyncResults()
    {
        SyncResults.Hide();
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Closing this dialog means dropping its view model, since IsAnyDialogOpen checks it for null.
    /// </summary>
    [RelayCommand]
    private void CloseDuplicateReview()
    {
        DuplicateReviewDialog = null;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Elapsed time is measured against UtcNow, so the service's time must be UTC. For example, 90
    /// minutes gives TotalMinutes 90, which is not under 60, and TotalHours 1.5, which is under 24,
    /// so the text is "1 hours ago". 30 seconds gives "Just now", and 53 hours gives "2 days ago".
    /// </summary>
    private void UpdateLastSyncText()
    {
        var lastSync = _bankSyncService.GetLastSyncTime();
        if (lastSync == null)
        {
            LastSyncText = null;
        }
        else
        {
            // A last-sync time in the future gives a negative span, which falls under 1 minute and
            // reads "Just now".
            var elapsed = DateTime.UtcNow - lastSync.Value;
            LastSyncText = elapsed.TotalMinutes < 1
                ? "Just now"
                : elapsed.TotalMinutes < 60
                    ? $"{(int)elapsed.TotalMinutes} minutes ago"
                    : elapsed.TotalHours < 24
                        ? $"{(int)elapsed.TotalHours} hours ago"
                        : $"{(int)elapsed.TotalDays} days ago";
        }
    }

    /// <summary>
    /// Replaces the whole status object, so bindings to GlobalStatus see a single change
    /// notification.
    /// </summary>
    private void UpdateGlobalStatus()
    {
        GlobalStatus = _bankSyncService.GetGlobalSyncStatus();
    }

    /// <summary>
    /// Gets a display string for the sync frequency.
    /// </summary>
    public static string GetFrequencyDisplayText(SyncFrequency frequency) => frequency switch
    {
        SyncFrequency.EveryHour => "Every hour",
        SyncFrequency.Every4Hours => "Every 4 hours",
        SyncFrequency.Every12Hours => "Every 12 hours",
        SyncFrequency.Daily => "Daily",
        SyncFrequency.ManualOnly => "Manual only",
        _ => frequency.ToString()
    };
}
