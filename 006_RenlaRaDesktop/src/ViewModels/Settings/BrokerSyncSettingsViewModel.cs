/*
 * Backs the broker sync settings screen. It loads the client ID, the decrypted consumer key, the
 * enabled flag and the last sync time from the settings service, and writes each user edit back at
 * once, encrypting the key again. Connect opens the portal address in the default browser and then
 * polls in the background until the sync service reports a connection, which triggers the same
 * sync as the Sync command. Sync hands the service a set of callbacks so it can drive the account
 * mapping and progress dialogs held by this view model. One cancellation source is shared by
 * connect, sync and disconnect, so a new connect cancels the previous poll before starting its
 * own.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetBrokerConnection;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for Broker Sync settings (SnapTrade API).
/// Minimal implementation with graceful degradation.
/// </summary>
public partial class BrokerSyncSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    private readonly IScopedMediator _mediator;
    /// <summary>
    /// Optional. When null, connect and sync report the service as unavailable, and the status
    /// check and the poll return without changing state.
    /// </summary>
    private readonly ISnapTradeSyncService? _snapTradeSyncService;
    private readonly ILogger<BrokerSyncSettingsViewModel>? _logger;
    /// <summary>
    /// True only while LoadSettings runs, so the generated change handlers do not write the values
    /// just read back to the settings service.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Owns the running portal poll. Connect cancels it and replaces it, and sync and disconnect
    /// cancel it.
    /// </summary>
    private CancellationTokenSource? _portalPollCts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAccountMappingDialogOpen))]
    private BrokerAccountMappingDialogViewModel? _accountMappingDialog;

    [ObservableProperty]
    private SyncProgressDialogViewModel? _syncProgressDialog;

    [ObservableProperty]
    private bool _isSyncProgressDialogOpen;

    public bool IsAccountMappingDialogOpen => AccountMappingDialog != null;
    
    [ObservableProperty]
    private string _snapTradeClientId = string.Empty;
    
    [ObservableProperty]
    private string _snapTradeConsumerKey = string.Empty;
    
    [ObservableProperty]
    private bool _snapTradeEnabled;
    
    [ObservableProperty]
    private DateTime? _snapTradeLastSync;
    
    [ObservableProperty]
    private bool _isConnected;
    
    [ObservableProperty]
    private bool _isConnecting;
    
    [ObservableProperty]
    private bool _isSyncing;
    
    /// <summary>
    /// HasInfoMessage depends on both this and HasError, so both notify it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasInfoMessage))]
    private string _statusMessage = string.Empty;
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasInfoMessage))]
    private bool _hasError;
    
    [ObservableProperty]
    private int _linkedAccountCount;
    
    [ObservableProperty]
    private string _institutionName = string.Empty;
    
    [ObservableProperty]
    private bool _showConsumerKey;
    
    /// <summary>
    /// Masked consumer key for display (shows only first and last 4 chars).
    /// </summary>
    public string MaskedConsumerKey => MaskApiKey(SnapTradeConsumerKey);
    
    /// <summary>
    /// Whether credentials are configured.
    /// </summary>
    public bool HasCredentials => 
        !string.IsNullOrWhiteSpace(SnapTradeClientId) && 
        !string.IsNullOrWhiteSpace(SnapTradeConsumerKey);
    
    /// <summary>
    /// Whether there is an informational message to display (non-error, non-empty).
    /// </summary>
    public bool HasInfoMessage => !HasError && !string.IsNullOrEmpty(StatusMessage);
    
    /// <summary>
    /// Whether the user can connect.
    /// </summary>
    public bool CanConnect => HasCredentials && !IsConnecting && !IsConnected;
    
    /// <summary>
    /// The connection check is started but not awaited, so IsConnected and the connection details
    /// may arrive after construction; any failure there is only logged.
    /// </summary>
    public BrokerSyncSettingsViewModel(
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService,
        IScopedMediator mediator,
        ISnapTradeSyncService? snapTradeSyncService = null,
        ILogger<BrokerSyncSettingsViewModel>? logger = null)
    {
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _snapTradeSyncService = snapTradeSyncService;
        _logger = logger;
        LoadSettings();
        // Fire and forget - don't await in constructor
        _ = CheckConnectionStatusAsync();
    }
    
    private void LoadSettings()
    {
        _isLoading = true;
        try
        {
            _logger?.LogDebug("[BrokerSyncSettings] Loading settings...");
            
            // Load SnapTrade settings
            SnapTradeClientId = _settingsService.SnapTradeClientId;
            // The stored key is encrypted. Decrypting it here keeps the in-memory property as
            // plain text for masking and for the credential checks.
            var consumerKey = _encryptionService.Decrypt(_settingsService.SnapTradeConsumerKey);
            SnapTradeConsumerKey = consumerKey;
            SnapTradeEnabled = _settingsService.SnapTradeEnabled;
            SnapTradeLastSync = _settingsService.SnapTradeLastSync;
            
            // Logs only whether each value is present, never the values themselves.
            _logger?.LogDebug("[BrokerSyncSettings] Settings loaded: HasClientId={HasClientId}, HasKey={HasKey}, Enabled={Enabled}",
                !string.IsNullOrEmpty(SnapTradeClientId),
                !string.IsNullOrEmpty(consumerKey),
                SnapTradeEnabled);
        }
        finally
        {
            // Resetting in finally keeps the change handlers active even when a read or the
            // decryption throws.
            _isLoading = false;
        }
    }
    
    private async Task CheckConnectionStatusAsync()
    {
        try
        {
            if (_snapTradeSyncService == null)
            {
                _logger?.LogDebug("[BrokerSyncSettings] SnapTrade sync service not available");
                return;
            }
            
            // IsConnected is set from the service before the details are queried, so it holds even
            // when the query returns null.
            var isConnected = await _snapTradeSyncService.IsConnectedAsync();
            IsConnected = isConnected;
            
            if (isConnected)
            {
                // Try to get connection details
                var connection = await _mediator.Send(new GetBrokerConnectionQuery
                {
                    Provider = BrokerProvider.SnapTrade
                });
                
                if (connection != null)
                {
                    InstitutionName = connection.InstitutionName ?? "SnapTrade";
                    // Counts only the linked accounts mapped to an internal account. For example,
                    // three linked accounts with two mapped give 2, and a null list gives 0.
                    LinkedAccountCount = connection.LinkedAccounts?.Count(la => la.InternalAccountId != null) ?? 0;
                    SnapTradeLastSync = connection.LastSuccessfulSync;
                }
            }
        }
        catch (Exception ex)
        {
            // This runs unawaited from the constructor and after a sync, so a failure only logs
            // and leaves the earlier values in place.
            _logger?.LogError(ex, "[BrokerSyncSettings] Failed to check connection status");
        }
    }
    
    /// <summary>
    /// Keeps the first and last four characters and stars out the middle, capped at 20 stars. A
    /// 12-character key "ABCDEFGHIJKL" becomes "ABCD****IJKL", a 40-character key shows 4+20+4
    /// characters, and a key of 8 or fewer characters is stars only.
    /// </summary>
    private static string MaskApiKey(string apiKey)
    {
        if (string.IsNullOrEmpty(apiKey))
            return string.Empty;
        
        if (apiKey.Length <= 8)
            return new string('*', apiKey.Length);
        
        return apiKey[..4] + new string('*', Math.Min(apiKey.Length - 8, 20)) + apiKey[^4..];
    }
    
    [RelayCommand]
    private void ToggleShowConsumerKey()
    {
        ShowConsumerKey = !ShowConsumerKey;
    }
    
    /// <summary>
    /// Edits are saved immediately. HasCredentials and CanConnect are computed, so they are
    /// notified by hand here.
    /// </summary>
    partial void OnSnapTradeClientIdChanged(string value)
    {
        if (_isLoading) return;
        _settingsService.SnapTradeClientId = value;
        OnPropertyChanged(nameof(HasCredentials));
        OnPropertyChanged(nameof(CanConnect));
    }
    
    partial void OnSnapTradeConsumerKeyChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedConsumerKey));
        // The key is stored only in encrypted form. The masked display is notified before the
        // save.
        _settingsService.SnapTradeConsumerKey = _encryptionService.Encrypt(value);
        OnPropertyChanged(nameof(HasCredentials));
        OnPropertyChanged(nameof(CanConnect));
    }
    
    partial void OnSnapTradeEnabledChanged(bool value)
    {
        if (_isLoading) return;
        _settingsService.SnapTradeEnabled = value;
    }
    
    /// <summary>
    /// CanConnect reads IsConnected and IsConnecting, so each of their handlers notifies it.
    /// </summary>
    partial void OnIsConnectedChanged(bool value)
    {
        OnPropertyChanged(nameof(CanConnect));
    }
    
    partial void OnIsConnectingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanConnect));
    }
    
    [RelayCommand]
    private async Task ConnectAsync()
    {
        // Both guards set an error message and return before IsConnecting is touched.
        if (_snapTradeSyncService == null)
        {
            HasError = true;
            StatusMessage = "SnapTrade service is not available.";
            return;
        }
        
        if (!HasCredentials)
        {
            HasError = true;
            StatusMessage = "Please enter your SnapTrade Client ID and Consumer Key first.";
            return;
        }
        
        try
        {
            IsConnecting = true;
            HasError = false;
            StatusMessage = "Opening SnapTrade connection portal...";

            var portalUrl = await _snapTradeSyncService.GetConnectionPortalUrlAsync();

            // Open in default browser
            var psi = new ProcessStartInfo
            {
                FileName = portalUrl,
                UseShellExecute = true
            };
            // UseShellExecute lets the operating system open the address with its default handler
            // instead of treating it as an executable path.
            Process.Start(psi);
            
            StatusMessage = "Waiting for brokerage connection to complete...";
            _logger?.LogInformation("[BrokerSyncSettings] Opened SnapTrade portal, starting connection polling");

            // Start background polling to detect when user completes connection
            _portalPollCts?.Cancel();
            // The previous poll is cancelled first, so clicking Connect again leaves only one poll
            // running.
            _portalPollCts = new CancellationTokenSource();
            // Not awaited. ConnectAsync finishes and clears IsConnecting while the poll keeps
            // running.
            _ = PollForConnectionAsync(_portalPollCts.Token);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BrokerSyncSettings] Failed to open connection portal");
            HasError = true;
            StatusMessage = "Failed to open connection portal: " + ex.Message;
        }
        finally
        {
            // IsConnecting covers only fetching and opening the portal, not the wait for the
            // brokerage connection.
            IsConnecting = false;
        }
    }

    /// <summary>
    /// Polls SnapTrade every 3 seconds for up to 2 minutes to detect when the user
    /// has completed the brokerage connection portal. Auto-triggers sync on detection.
    /// </summary>
    private async Task PollForConnectionAsync(CancellationToken ct)
    {
        try
        {
            // 40 attempts at 3 seconds each gives the two-minute window.
            const int maxAttempts = 40; // 40 × 3s = 2 minutes
            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
                // Task.Delay also watches the token, so cancellation before or during the wait
                // ends the loop through the OperationCanceledException handler.
                ct.ThrowIfCancellationRequested();
                await Task.Delay(TimeSpan.FromSeconds(3), ct);

                // Checked inside the loop because the poll can start only after ConnectAsync has
                // passed its own null check.
                if (_snapTradeSyncService == null) return;

                var isConnected = await _snapTradeSyncService.IsConnectedAsync();
                if (isConnected)
                {
                    _logger?.LogInformation("[BrokerSyncSettings] Connection detected after polling, auto-triggering sync");

                    // Update status and start sync
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        // Status and sync run on the UI thread because the sync changes bound
                        // properties and opens dialogs.
                        StatusMessage = "Connection detected! Starting sync...";
                        // SyncAccountsAsync cancels this poll's own token, but the poll returns
                        // right after the sync, so that cancellation has no further effect here.
                        await SyncAccountsAsync();
                    });
                    return;
                }
            }

            // Timed out
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // After the timeout the user is pointed at the manual Sync command.
                StatusMessage = "Connection not detected. Complete the connection in your browser, then click 'Sync Accounts'.";
            });
        }
        catch (OperationCanceledException)
        {
            // Silently cancelled (user clicked Sync or Disconnect)
        }
        catch (Exception ex)
        {
            // Any other failure ends the poll with a log entry only, leaving the waiting message
            // on screen.
            _logger?.LogError(ex, "[BrokerSyncSettings] Error during connection polling");
        }
    }
    
    [RelayCommand]
    private async Task SyncAccountsAsync()
    {
        if (_snapTradeSyncService == null)
        {
            HasError = true;
            StatusMessage = "SnapTrade service is not available.";
            return;
        }

        // Cancel polling — user is taking manual control of the sync
        _portalPollCts?.Cancel();

        // The same flow runs for the Sync command and for the poll's automatic sync.
        try
        {
            IsSyncing = true;
            HasError = false;
            StatusMessage = "Syncing accounts from SnapTrade...";

            // These callbacks let the sync service pause for the mapping dialog, report broken
            // links, show and hide progress, and record completion.
            var callbacks = new RenlaRa.Desktop.Services.SnapTradeSyncCallbacks
            {
                ShowAccountMappingDialog = ShowAccountMappingDialogAsync,
                ShowBrokenLinksDialog = ShowBrokenLinksDialogAsync,
                ShowProgressDialog = OnShowSyncProgressDialog,
                HideProgressDialog = OnHideSyncProgressDialog,
                OnSyncCompleted = OnSyncCompletedAsync
            };

            var result = await _snapTradeSyncService.SyncAsync(callbacks);

            if (result.Success)
            {
                // A successful sync marks the view as connected even if the earlier status check
                // failed.
                IsConnected = true;
                StatusMessage = $"Sync complete: {result.UpdatedHoldings} holdings updated, {result.NewSecurities} new securities.";
                SnapTradeLastSync = DateTime.UtcNow;
                _settingsService.SnapTradeLastSync = DateTime.UtcNow;
                // Refreshes the institution name and linked account count. This can replace
                // SnapTradeLastSync with the connection's stored last successful sync.
                await CheckConnectionStatusAsync();
            }
            else if (result.WasCancelled)
            {
                // A cancelled sync is reported as plain information, not as an error.
                StatusMessage = "Sync was cancelled.";
            }
            else
            {
                HasError = true;
                // Falls back to a generic text when the service gives no error message.
                StatusMessage = result.ErrorMessage ?? "Sync failed.";
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BrokerSyncSettings] Sync failed");
            HasError = true;
            StatusMessage = "Sync failed: " + ex.Message;
        }
        finally
        {
            // Runs on every outcome, so the sync state never stays set after a failure.
            IsSyncing = false;
        }
    }
    
    [RelayCommand]
    private void Disconnect()
    {
        // Cancels any running poll so it cannot start a sync after disconnecting.
        _portalPollCts?.Cancel();

        // Clear user secret (keep client credentials)
        _settingsService.SnapTradeUserId = string.Empty;
        // Only the per-user identity and the last sync time are cleared; the client ID and
        // consumer key stay saved.
        _settingsService.SnapTradeUserSecret = string.Empty;
        _settingsService.SnapTradeLastSync = null;

        IsConnected = false;
        LinkedAccountCount = 0;
        InstitutionName = string.Empty;
        SnapTradeLastSync = null;
        StatusMessage = "Disconnected from SnapTrade.";

        _logger?.LogInformation("[BrokerSyncSettings] SnapTrade disconnected");
    }
    
    [RelayCommand]
    private void ClearCredentials()
    {
        // These assignments run the change handlers, so the empty ID, the encrypted empty key and
        // the disabled flag are saved at once.
        SnapTradeClientId = string.Empty;
        SnapTradeConsumerKey = string.Empty;
        SnapTradeEnabled = false;
        Disconnect();
        // Clears the message that Disconnect has just set.
        StatusMessage = string.Empty;
    }
    
    [RelayCommand]
    private void OpenSnapTradeWebsite()
    {
        try
        {
            // Failures here are only logged, and the user sees no message.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://snaptrade.com/",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BrokerSyncSettings] Failed to open SnapTrade website");
        }
    }
    
    private async Task<List<BrokerSyncAccountInfo>?> ShowAccountMappingDialogAsync(
        List<Application.Investments.Records.ExternalBrokerAccount> accounts,
        Guid? existingConnectionId)
    {
        // Bridges the dialog's callbacks to the awaited result. It yields the chosen accounts, or
        // null when the user cancels.
        var tcs = new TaskCompletionSource<List<BrokerSyncAccountInfo>?>();

        // Assigning the dialog opens it. Each callback clears it before completing the task, so
        // the dialog is gone before the sync service resumes.
        AccountMappingDialog = new BrokerAccountMappingDialogViewModel(_mediator, accounts, existingConnectionId, _logger)
        {
            OnCompleted = accountsToSync =>
            {
                AccountMappingDialog = null;
                tcs.SetResult(accountsToSync);
            },
            OnCancelled = () =>
            {
                AccountMappingDialog = null;
                tcs.SetResult(null);
            }
        };

        // The dialog is initialised first; the method then waits until the user confirms or
        // cancels.
        await AccountMappingDialog.InitializeAsync();
        return await tcs.Task;
    }

    private Task<bool> ShowBrokenLinksDialogAsync(List<LinkedBrokerAccountDto> brokenLinks)
    {
        // Automatically continue with sync
        _logger?.LogWarning("[BrokerSyncSettings] {Count} broken links found, continuing sync", brokenLinks.Count);
        // Returns true without asking the user, so the sync goes on past broken links; only a
        // warning with their count is logged.
        return Task.FromResult(true);
    }

    private void OnShowSyncProgressDialog(SyncProgressDialogViewModel progressDialog)
    {
        SyncProgressDialog = progressDialog;
        // Hooks the completion callback so the dialog can close its own open flag.
        SyncProgressDialog.OnCompleted = OnSyncProgressCompleted;
        IsSyncProgressDialogOpen = true;
    }

    private void OnHideSyncProgressDialog()
    {
        IsSyncProgressDialogOpen = false;
        // Clears both the flag and the instance, unlike the completion callback, which only closes
        // the flag.
        SyncProgressDialog = null;
    }

    private Task OnSyncCompletedAsync()
    {
        // Saves the time to settings and shows it on screen in UTC.
        _settingsService.SnapTradeLastSync = DateTime.UtcNow;
        SnapTradeLastSync = DateTime.UtcNow;
        return Task.CompletedTask;
    }

    private void OnSyncProgressCompleted(int totalNew, int totalSkipped, bool wasCancelled)
    {
        _logger?.LogInformation("[BrokerSyncSettings] Sync progress completed: {New} new, {Skipped} skipped, cancelled={Cancelled}",
            totalNew, totalSkipped, wasCancelled);

        // Closes the view only. SyncProgressDialog keeps its instance until the hide callback
        // clears it.
        IsSyncProgressDialogOpen = false;
    }
}
