/*
 * Backs a settings page that configures external account-sync connections, shown as provider tabs,
 * plus a group of Amazon matching options. The constructor builds the tabs, then reads every
 * stored value from the settings service and decrypts the stored secrets, while a loading flag
 * stops the generated change handlers from writing them straight back. After loading, each edit
 * goes through a partial change handler that stores the value (encrypting secrets) and recomputes
 * that provider's status. For SimpleFin, a pasted setup token is exchanged through an adapter from
 * the bank connection factory. The discovered accounts open a mapping dialog, and its completion
 * callback starts a transaction sync shown in a progress dialog that can carry on as a background
 * window.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Domain.Banking;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Common.Settings;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for Connections settings with tabbed interface for bank/investment providers
/// </summary>
public partial class ConnectionsSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    /// <summary>
    /// Optional. When it is null, each SimpleFin command that needs an adapter takes its no-adapter
    /// branch: connect and sync report an error, the test falls back to a format check, and the
    /// website command uses a fixed portal address.
    /// </summary>
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    private readonly IScopedMediator _mediator;
    /// <summary>
    /// Optional. Without it, completing the account mapping closes the dialog but starts no
    /// transaction sync.
    /// </summary>
    private readonly ISimpleFinSyncService? _simpleFinSyncService;
    private readonly ILogger<ConnectionsSettingsViewModel>? _logger;
    /// <summary>
    /// True while stored values are copied into the observable properties. Change handlers that
    /// check it return early, so loading doesn't re-encrypt secrets or write values back to the
    /// settings service. Only the two load methods set it. Handlers without the check (setup mode,
    /// setup token, connecting flag) still run during loading.
    /// </summary>
    private bool _isLoading;

    #region AccountMappingDialog

    /// <summary>
    /// Derived from the dialog instance itself. The NotifyPropertyChangedFor attribute below
    /// re-raises this whenever the dialog is assigned or cleared.
    /// </summary>
    public bool IsAccountMappingDialogOpen => AccountMappingDialog is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAccountMappingDialogOpen))]
    private SimpleFinAccountMappingDialogViewModel? _accountMappingDialog;

    #endregion

    #region Tab Management

    /// <summary>
    /// Filled once by InitializeTabs in the constructor. The order of insertion decides which tab
    /// is selected first.
    /// </summary>
    public ObservableCollection<ConnectionProviderTab> ProviderTabs { get; } = [];

    /// <summary>
    /// Set to the first visible tab at start and afterwards by the SelectTab command. It is null
    /// only if no tab is visible.
    /// </summary>
    [ObservableProperty]
    private ConnectionProviderTab? _selectedTab;

    #endregion

    #region SimpleFin Configuration

    [ObservableProperty]
    private string _simpleFinAccessUrl = string.Empty;

    [ObservableProperty]
    private bool _simpleFinEnabled;

    [ObservableProperty]
    private DateTime? _simpleFinLastSync;

    [ObservableProperty]
    private SimpleFinConnectionStatus _simpleFinStatus = SimpleFinConnectionStatus.NotConfigured;

    [ObservableProperty]
    private bool _isTestingSimpleFin;

    [ObservableProperty]
    private bool _showSimpleFinAccessUrl;

    [ObservableProperty]
    private bool _isSimpleFinSetupMode;

    [ObservableProperty]
    private int _simpleFinSetupStep = 1;

    [ObservableProperty]
    private string _simpleFinSetupToken = string.Empty;

    [ObservableProperty]
    private bool _isConnectingSimpleFin;

    [ObservableProperty]
    private string _simpleFinSetupMessage = string.Empty;

    [ObservableProperty]
    private bool _hasSimpleFinSetupError;

    [ObservableProperty]
    private int _simpleFinAccountCount;

    [ObservableProperty]
    private bool _isSyncingSimpleFin;

    [ObservableProperty]
    private bool _isSyncProgressDialogOpen;

    /// <summary>
    /// Stays set while a sync continues in the background, even after the modal flag has cleared.
    /// OnSyncProgressCompleted drops it otherwise.
    /// </summary>
    [ObservableProperty]
    private SyncProgressDialogViewModel? _syncProgressDialog;

    /// <summary>
    /// Set when the progress dialog closes while its sync is still running. Cleared when a later
    /// close finds no sync running.
    /// </summary>
    [ObservableProperty]
    private bool _isBackgroundSyncInProgress;

    [ObservableProperty]
    private string _backgroundSyncStatusText = string.Empty;

    /// <summary>
    /// Connected here only means a non-empty access URL is held. It ignores SimpleFinEnabled and
    /// SimpleFinStatus, so a disabled or failed connection still counts.
    /// </summary>
    public bool IsSimpleFinConnected => !string.IsNullOrEmpty(SimpleFinAccessUrl);

    /// <summary>
    /// ShowSimpleFinSetup and ShowSimpleFinConnected are exact complements. With a URL and setup
    /// mode off, only the connected view shows. Clearing the URL or turning setup mode on shows
    /// only the setup view.
    /// </summary>
    public bool ShowSimpleFinSetup => !IsSimpleFinConnected || IsSimpleFinSetupMode;

    public bool ShowSimpleFinConnected => IsSimpleFinConnected && !IsSimpleFinSetupMode;

    /// <summary>
    /// Recomputed through notifications from the setup-token and connecting-flag handlers, because
    /// the generated properties don't raise changes for this derived one.
    /// </summary>
    public bool CanConnectSimpleFin => !string.IsNullOrWhiteSpace(SimpleFinSetupToken) && !IsConnectingSimpleFin;

    /// <summary>
    /// The change notification for this comes from OnSimpleFinAccessUrlChanged, which skips it
    /// during loading.
    /// </summary>
    public string MaskedSimpleFinAccessUrl => MaskAccessUrl(SimpleFinAccessUrl);

    #endregion

    #region SnapTrade Configuration

    [ObservableProperty]
    private string _snapTradeClientId = string.Empty;

    [ObservableProperty]
    private string _snapTradeConsumerKey = string.Empty;

    [ObservableProperty]
    private bool _snapTradeEnabled;

    [ObservableProperty]
    private DateTime? _snapTradeLastSync;

    [ObservableProperty]
    private SnapTradeConnectionStatus _snapTradeStatus = SnapTradeConnectionStatus.NotConfigured;

    [ObservableProperty]
    private bool _isTestingSnapTrade;

    [ObservableProperty]
    private bool _showSnapTradeConsumerKey;

    /// <summary>
    /// Raised on change by OnSnapTradeConsumerKeyChanged. MaskApiKey sets the masking rules.
    /// </summary>
    public string MaskedSnapTradeConsumerKey => MaskApiKey(SnapTradeConsumerKey);

    #endregion

    #region Plaid Configuration (Coming Soon)

    [ObservableProperty]
    private string _plaidClientId = string.Empty;

    [ObservableProperty]
    private string _plaidSecret = string.Empty;

    /// <summary>
    /// The default matches the first entry of PlaidEnvironments. The stored value replaces it on
    /// load.
    /// </summary>
    [ObservableProperty]
    private string _plaidEnvironment = "sandbox";

    [ObservableProperty]
    private bool _plaidEnabled;

    [ObservableProperty]
    private PlaidConnectionStatus _plaidStatus = PlaidConnectionStatus.NotConfigured;

    [ObservableProperty]
    private bool _isTestingPlaid;

    [ObservableProperty]
    private bool _showPlaidSecret;

    public string MaskedPlaidSecret => MaskApiKey(PlaidSecret);

    /// <summary>
    /// Plaid settings are hidden. Show a "Coming Soon" message instead.
    /// </summary>
    public bool ShowPlaidSettings => false;

    public ObservableCollection<string> PlaidEnvironments { get; } =
    [
        "sandbox",
        "development",
        "production"
    ];

    #endregion

    #region Amazon Settings

    /// <summary>
    /// These defaults apply only until LoadAmazonSettings replaces them with the stored values in
    /// the constructor.
    /// </summary>
    [ObservableProperty]
    private int _amazonAutoMatchThreshold = 85;

    [ObservableProperty]
    private int _amazonDateToleranceDays = 7;

    [ObservableProperty]
    private bool _amazonExcludeAWS = true;

    [ObservableProperty]
    private bool _amazonExcludePrime = true;

    [ObservableProperty]
    private bool _amazonAutoCreateSplits;

    #endregion

    /// <summary>
    /// The settings, encryption and mediator services are required and checked for null. The
    /// factory, sync service and logger may be absent and are null-checked where they are used.
    /// Tabs are built before the two load methods, and each load method runs with the loading flag
    /// set.
    /// </summary>
    public ConnectionsSettingsViewModel(
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService,
        IScopedMediator mediator,
        IBankConnectionFactory? bankConnectionFactory = null,
        ISimpleFinSyncService? simpleFinSyncService = null,
        IOptions<AmazonSettings>? amazonSettings = null,
        ILogger<ConnectionsSettingsViewModel>? logger = null)
    {
        ArgumentNullException.ThrowIfNull(settingsService);
        ArgumentNullException.ThrowIfNull(encryptionService);
        ArgumentNullException.ThrowIfNull(mediator);

        _settingsService = settingsService;
        _encryptionService = encryptionService;
        _mediator = mediator;
        _bankConnectionFactory = bankConnectionFactory;
        _simpleFinSyncService = simpleFinSyncService;
        _logger = logger;

        InitializeTabs();
        LoadCurrentSettings();
        LoadAmazonSettings();
    }

    /// <summary>
    /// Adds the three provider tabs. The Plaid tab is added with IsVisible false, so it is never
    /// picked as the default selection.
    /// </summary>
    private void InitializeTabs()
    {
        ProviderTabs.Add(new ConnectionProviderTab
        {
            Id = "simplefin",
            Name = "SimpleFin",
            Description = "Bank account sync via SimpleFin Bridge",
            ProviderType = ConnectionProviderType.Banking,
            IsVisible = true
        });

        ProviderTabs.Add(new ConnectionProviderTab
        {
            Id = "snaptrade",
            Name = "SnapTrade",
            Description = "Investment account sync via SnapTrade",
            ProviderType = ConnectionProviderType.Investments,
            IsVisible = true
        });

        ProviderTabs.Add(new ConnectionProviderTab
        {
            Id = "plaid",
            Name = "Plaid",
            Description = "Bank sync via Plaid (Coming Soon)",
            ProviderType = ConnectionProviderType.Banking,
            IsVisible = false // Hidden for v1
        });

        // Select first visible tab by default
        SelectedTab = ProviderTabs.FirstOrDefault(t => t.IsVisible);
    }

    /// <summary>
    /// Copies stored settings into the properties with the change handlers muted. One try block
    /// covers every provider. If any step throws, the values after it keep their defaults, the
    /// error goes only to the console, and the finally still clears the loading flag.
    /// </summary>
    private void LoadCurrentSettings()
    {
        _isLoading = true;
        try
        {
            Console.WriteLine("[ConnectionsSettingsVM] Loading settings...");

            // Load SimpleFin settings
            var accessUrl = _encryptionService.Decrypt(_settingsService.SimpleFinAccessUrl);
            SimpleFinAccessUrl = accessUrl;
            SimpleFinEnabled = _settingsService.SimpleFinEnabled;
            SimpleFinLastSync = _settingsService.SimpleFinLastSync;
            // Needed here because the URL and enabled handlers, which would normally recompute the
            // status, return early while loading.
            UpdateSimpleFinStatus();

            // Load SnapTrade settings
            SnapTradeClientId = _settingsService.SnapTradeClientId;
            var consumerKey = _encryptionService.Decrypt(_settingsService.SnapTradeConsumerKey);
            SnapTradeConsumerKey = consumerKey;
            SnapTradeEnabled = _settingsService.SnapTradeEnabled;
            SnapTradeLastSync = _settingsService.SnapTradeLastSync;
            UpdateSnapTradeStatus();

            // Load Plaid settings
            PlaidClientId = _settingsService.PlaidClientId;
            var plaidSecret = _encryptionService.Decrypt(_settingsService.PlaidSecret);
            PlaidSecret = plaidSecret;
            PlaidEnvironment = _settingsService.PlaidEnvironment;
            PlaidEnabled = _settingsService.PlaidEnabled;
            UpdatePlaidStatus();

            Console.WriteLine("[ConnectionsSettingsVM] Settings loaded:");
            // Only presence flags are logged, not the decrypted values.
            Console.WriteLine($"  SimpleFin: Enabled={SimpleFinEnabled}, HasUrl={!string.IsNullOrEmpty(accessUrl)}");
            Console.WriteLine($"  SnapTrade: Enabled={SnapTradeEnabled}, HasClientId={!string.IsNullOrEmpty(SnapTradeClientId)}");
            Console.WriteLine($"  Plaid: Enabled={PlaidEnabled} (hidden)");

            // Load linked accounts count from database (fire and forget)
            _ = LoadLinkedAccountsCountAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Error loading settings: {ex.Message}");
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Loads the count of linked accounts from the database.
    /// </summary>
    private async Task LoadLinkedAccountsCountAsync()
    {
        // Started from LoadCurrentSettings without being awaited, so it finishes after the loading
        // flag is cleared. Catching every exception here keeps the discarded task from ending in a
        // fault.
        try
        {
            // Get active SimpleFin connections
            var connections = await _mediator.Send(new GetActiveBankConnectionsQuery());
            // Only the first active connection whose provider reports IsSimpleFin is counted.
            var simpleFinConnection = connections.FirstOrDefault(c => c.Provider.IsSimpleFin());

            // With no such connection, the count keeps its current value, which is zero on first
            // load.
            if (simpleFinConnection != null)
            {
                // Count linked accounts that have an InternalAccountId (fully mapped)
                var linkedCount = simpleFinConnection.LinkedAccounts?
                    .Count(la => la.InternalAccountId != null) ?? 0;

                // Counts only mapped links. For example, five linked accounts of which three have
                // an InternalAccountId give 3. A null LinkedAccounts list gives 0.
                SimpleFinAccountCount = linkedCount;
                Console.WriteLine($"[ConnectionsSettingsVM] Loaded {linkedCount} linked SimpleFin accounts from database");
            }
            else
            {
                Console.WriteLine($"[ConnectionsSettingsVM] No SimpleFin connection found in database");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Error loading linked accounts count: {ex.Message}");
        }
    }

    /// <summary>
    /// Uses the same muting pattern as LoadCurrentSettings but has no catch. An exception from the
    /// settings service propagates out of the constructor.
    /// </summary>
    private void LoadAmazonSettings()
    {
        _isLoading = true;
        try
        {
            AmazonAutoMatchThreshold = _settingsService.AmazonAutoMatchThreshold;
            AmazonDateToleranceDays = _settingsService.AmazonDateToleranceDays;
            AmazonExcludeAWS = _settingsService.AmazonExcludeAWS;
            AmazonExcludePrime = _settingsService.AmazonExcludePrime;
            AmazonAutoCreateSplits = _settingsService.AmazonAutoCreateSplits;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Writes all five values together, so a change to any single Amazon property brings the whole
    /// group in the store up to date.
    /// </summary>
    private void SaveAmazonSettingsToPreferences()
    {
        _settingsService.AmazonAutoMatchThreshold = AmazonAutoMatchThreshold;
        _settingsService.AmazonDateToleranceDays = AmazonDateToleranceDays;
        _settingsService.AmazonExcludeAWS = AmazonExcludeAWS;
        _settingsService.AmazonExcludePrime = AmazonExcludePrime;
        _settingsService.AmazonAutoCreateSplits = AmazonAutoCreateSplits;
    }

    /// <summary>
    /// The order of the checks decides precedence: disabled wins over a missing URL, so enabled
    /// false with an empty URL gives Disabled. This method never yields Testing, Failed or
    /// Configured. Those come only from TestSimpleFinConnectionAsync and are overwritten the next
    /// time this runs.
    /// </summary>
    private void UpdateSimpleFinStatus()
    {
        if (!SimpleFinEnabled)
        {
            SimpleFinStatus = SimpleFinConnectionStatus.Disabled;
            return;
        }

        if (string.IsNullOrWhiteSpace(SimpleFinAccessUrl))
        {
            SimpleFinStatus = SimpleFinConnectionStatus.NotConfigured;
            return;
        }

        SimpleFinStatus = SimpleFinConnectionStatus.Connected;
    }

    /// <summary>
    /// Same precedence as the SimpleFin version. Both the client ID and the consumer key must be
    /// non-blank to reach Configured.
    /// </summary>
    private void UpdateSnapTradeStatus()
    {
        if (!SnapTradeEnabled)
        {
            SnapTradeStatus = SnapTradeConnectionStatus.Disabled;
            return;
        }

        if (string.IsNullOrWhiteSpace(SnapTradeClientId) || string.IsNullOrWhiteSpace(SnapTradeConsumerKey))
        {
            SnapTradeStatus = SnapTradeConnectionStatus.NotConfigured;
            return;
        }

        SnapTradeStatus = SnapTradeConnectionStatus.Configured;
    }

    /// <summary>
    /// Mirrors the SnapTrade rule, using the client ID and the secret.
    /// </summary>
    private void UpdatePlaidStatus()
    {
        if (!PlaidEnabled)
        {
            PlaidStatus = PlaidConnectionStatus.Disabled;
            return;
        }

        if (string.IsNullOrWhiteSpace(PlaidClientId) || string.IsNullOrWhiteSpace(PlaidSecret))
        {
            PlaidStatus = PlaidConnectionStatus.NotConfigured;
            return;
        }

        PlaidStatus = PlaidConnectionStatus.Configured;
    }

    /// <summary>
    /// Three outcomes, by the URL's shape. An empty URL gives an empty string. Up to 30 characters
    /// gives one star per character, so a 12-character URL gives 12 stars. A longer URL with an '@'
    /// that is neither first nor last keeps only the part after the '@', behind a fixed masked
    /// prefix.
    /// </summary>
    private static string MaskAccessUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
            return string.Empty;

        if (url.Length <= 30)
            return new string('*', url.Length);

        // Mask the username and password portion of the URL
        var atIndex = url.IndexOf('@');
        // These bounds keep the text after the '@' non-empty. An '@' at index 0 or at the end
        // falls through to the prefix mask below.
        if (atIndex > 0 && atIndex < url.Length - 1)
        {
            var afterAt = url.Substring(atIndex + 1);
            return $"https://****:****@{afterAt}";
        }

        // Fallback for long URLs without a usable '@': the first 20 characters, then stars capped
        // at 30, then an ellipsis. A 35-character URL gives 20 characters and 15 stars. A
        // 70-character URL is capped at 20 characters and 30 stars.
        return url.Substring(0, 20) + new string('*', Math.Min(url.Length - 20, 30)) + "...";
    }

    /// <summary>
    /// Keys of up to 8 characters become all stars. Longer keys show their first 4 characters, then
    /// stars for the rest capped at 20, then an ellipsis. A 12-character key gives 4 characters and
    /// 8 stars. A 40-character key gives 4 characters and 20 stars.
    /// </summary>
    private static string MaskApiKey(string apiKey)
    {
        if (string.IsNullOrEmpty(apiKey))
            return string.Empty;

        if (apiKey.Length <= 8)
            return new string('*', apiKey.Length);

        return apiKey.Substring(0, 4) + new string('*', Math.Min(apiKey.Length - 4, 20)) + "...";
    }

    #region Commands

    [RelayCommand]
    private void SelectTab(ConnectionProviderTab tab)
    {
        SelectedTab = tab;
    }

    [RelayCommand]
    private void ToggleShowSimpleFinAccessUrl()
    {
        ShowSimpleFinAccessUrl = !ShowSimpleFinAccessUrl;
    }

    /// <summary>
    /// After loading, every edit of the URL re-raises the four derived properties, stores the
    /// encrypted value and recomputes status. Commands that clear or set the URL rely on this
    /// handler to store the change.
    /// </summary>
    partial void OnSimpleFinAccessUrlChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedSimpleFinAccessUrl));
        OnPropertyChanged(nameof(IsSimpleFinConnected));
        OnPropertyChanged(nameof(ShowSimpleFinSetup));
        OnPropertyChanged(nameof(ShowSimpleFinConnected));
        _settingsService.SimpleFinAccessUrl = _encryptionService.Encrypt(value);
        UpdateSimpleFinStatus();
    }

    /// <summary>
    /// Stores the flag and recomputes status. A command that sets SimpleFinStatus itself must do so
    /// after assigning this property, or the status computed here wins.
    /// </summary>
    partial void OnSimpleFinEnabledChanged(bool value)
    {
        if (_isLoading) return;
        _settingsService.SimpleFinEnabled = value;
        UpdateSimpleFinStatus();
    }

    /// <summary>
    /// Has no loading check, because it only re-raises the two derived view flags and stores
    /// nothing.
    /// </summary>
    partial void OnIsSimpleFinSetupModeChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowSimpleFinSetup));
        OnPropertyChanged(nameof(ShowSimpleFinConnected));
    }

    /// <summary>
    /// Has no loading check, because it only refreshes the derived connect flag and stores nothing.
    /// </summary>
    partial void OnSimpleFinSetupTokenChanged(string value)
    {
        OnPropertyChanged(nameof(CanConnectSimpleFin));
    }

    partial void OnIsConnectingSimpleFinChanged(bool value)
    {
        OnPropertyChanged(nameof(CanConnectSimpleFin));
    }

    /// <summary>
    /// Each assignment below goes through its change handler, so the empty URL and the false flag
    /// are stored at once. The handlers leave the status as Disabled, and the last line replaces it
    /// with NotConfigured, so that line has to stay last. Clearing the URL alone switches to the
    /// setup view without touching setup mode.
    /// </summary>
    [RelayCommand]
    private void StartSimpleFinSetup()
    {
        // Clear any existing connection to start fresh setup
        SimpleFinAccessUrl = string.Empty;
        SimpleFinEnabled = false;
        SimpleFinSetupToken = string.Empty;
        SimpleFinSetupMessage = string.Empty;
        HasSimpleFinSetupError = false;
        SimpleFinAccountCount = 0;
        SimpleFinStatus = SimpleFinConnectionStatus.NotConfigured;
    }

    /// <summary>
    /// Takes the portal address from the SimpleFin setup adapter when one exists and otherwise uses
    /// a fixed address. UseShellExecute lets the operating system open the address in the default
    /// browser. A failure becomes a visible setup error.
    /// </summary>
    [RelayCommand]
    private void OpenSimpleFinWebsite()
    {
        try
        {
            var portalUrl = _bankConnectionFactory?.GetSetupTokenAdapter(BankProvider.SimpleFIN)?.SetupPortalUrl
                ?? "https://beta-bridge.simplefin.org/simplefin/create";
            Process.Start(new ProcessStartInfo
            {
                FileName = portalUrl,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Failed to open SimpleFin website: {ex.Message}");
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "Failed to open browser. Please visit https://beta-bridge.simplefin.org manually.";
        }
    }

    [RelayCommand]
    private void OpenSimpleFinGuide()
    {
        try
        {
            // Resolved against the application's base directory. A missing file becomes a setup
            // error message instead of an exception.
            var guidePath = Path.Combine(AppContext.BaseDirectory, "Assets", "Docs", "SimpleFIN_Setup_Guide.pdf");
            if (File.Exists(guidePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = guidePath,
                    UseShellExecute = true
                });
            }
            else
            {
                Console.WriteLine($"[ConnectionsSettingsVM] Setup guide not found at: {guidePath}");
                HasSimpleFinSetupError = true;
                SimpleFinSetupMessage = "Setup guide not found. Please check the installation.";
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Failed to open setup guide: {ex.Message}");
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "Failed to open setup guide: " + ex.Message;
        }
    }

    /// <summary>
    /// The validation failures before the try return without touching IsConnectingSimpleFin. Inside
    /// the try, the connecting flag also turns CanConnectSimpleFin false, and the finally resets it
    /// on every path, including the early return on a failed exchange.
    /// </summary>
    [RelayCommand]
    private async Task ConnectSimpleFinAsync()
    {
        if (string.IsNullOrWhiteSpace(SimpleFinSetupToken))
        {
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "Please paste your SimpleFin setup token.";
            return;
        }

        var adapter = _bankConnectionFactory?.GetSetupTokenAdapter(BankProvider.SimpleFIN);
        if (adapter == null)
        {
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "SimpleFin service is not available. Please try again later.";
            return;
        }

        try
        {
            IsConnectingSimpleFin = true;
            HasSimpleFinSetupError = false;
            SimpleFinSetupMessage = "Connecting to SimpleFin...";

            var result = await adapter.ExchangeSetupTokenAsync(SimpleFinSetupToken);

            if (!result.Success)
            {
                HasSimpleFinSetupError = true;
                // An error message from the result is shown as it is. Only a null message falls
                // back to the generic text.
                SimpleFinSetupMessage = result.ErrorMessage ?? "Failed to connect. Please check your token and try again.";
                return;
            }

            // Successfully connected - save access URL and enable the connection
            var accessUrl = result.AccessUrl ?? string.Empty;
            // The URL is assigned first so its handler encrypts and stores it. Setting Enabled
            // next then recomputes status from that URL.
            SimpleFinAccessUrl = accessUrl;
            SimpleFinEnabled = true;
            // There is no change handler for the last-sync time, so both the store and the
            // property are written here directly.
            _settingsService.SimpleFinLastSync = DateTime.UtcNow;
            SimpleFinLastSync = DateTime.UtcNow;
            SimpleFinAccountCount = result.DiscoveredAccounts?.Count ?? 0;

            // Clear input
            SimpleFinSetupToken = string.Empty;
            SimpleFinSetupMessage = string.Empty;
            // Set explicitly after the handlers above have run, so Connected is the status that
            // remains.
            SimpleFinStatus = SimpleFinConnectionStatus.Connected;

            Console.WriteLine($"[ConnectionsSettingsVM] SimpleFin connected successfully. Found {SimpleFinAccountCount} accounts.");

            // Show account mapping dialog if we have discovered accounts
            if (result.DiscoveredAccounts?.Count > 0)
            {
                // Awaited inside the try, so the connecting flag stays set until the dialog has
                // initialized. The user's mapping choices come back later through the dialog
                // callbacks, not through this await. A null account list compares as false in the
                // condition above.
                await ShowAccountMappingDialogAsync(result.DiscoveredAccounts);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] SimpleFin connection failed: {ex.Message}");
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "Connection failed: " + ex.Message;
        }
        finally
        {
            IsConnectingSimpleFin = false;
        }
    }

    /// <summary>
    /// Mirrors StartSimpleFinSetup but also clears the stored and displayed last-sync time. As
    /// there, the handlers store the empty URL and the false flag, and the final line overrides the
    /// Disabled status they leave.
    /// </summary>
    [RelayCommand]
    private void DisconnectSimpleFin()
    {
        SimpleFinAccessUrl = string.Empty;
        SimpleFinEnabled = false;
        _settingsService.SimpleFinLastSync = null;
        SimpleFinLastSync = null;
        SimpleFinAccountCount = 0;
        SimpleFinStatus = SimpleFinConnectionStatus.NotConfigured;

        Console.WriteLine("[ConnectionsSettingsVM] SimpleFin disconnected.");
    }

    /// <summary>
    /// Re-fetches the account list with the held access URL and reopens the mapping dialog. Its
    /// guards mirror those in ConnectSimpleFinAsync.
    /// </summary>
    [RelayCommand]
    private async Task SyncSimpleFinAccountsAsync()
    {
        if (string.IsNullOrWhiteSpace(SimpleFinAccessUrl))
        {
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "No SimpleFin connection found.";
            return;
        }

        var adapter = _bankConnectionFactory?.GetSetupTokenAdapter(BankProvider.SimpleFIN);
        if (adapter == null)
        {
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "SimpleFin service is not available.";
            return;
        }

        try
        {
            IsSyncingSimpleFin = true;

            // Fetch discovered accounts
            var accounts = (await adapter.GetAccountsAsync(SimpleFinAccessUrl)).ToList();
            // Because the sequence was materialized with ToList, the count here and the dialog
            // below see the same fixed set of accounts.
            SimpleFinAccountCount = accounts.Count;
            // Last sync is stamped after a successful fetch, before any transactions are synced.
            _settingsService.SimpleFinLastSync = DateTime.UtcNow;
            SimpleFinLastSync = DateTime.UtcNow;

            Console.WriteLine($"[ConnectionsSettingsVM] Fetched {accounts.Count} accounts from SimpleFin.");

            // Show account mapping dialog if we have accounts
            if (accounts.Count > 0)
            {
                await ShowAccountMappingDialogAsync(accounts);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Failed to sync SimpleFin accounts: {ex.Message}");
            HasSimpleFinSetupError = true;
            SimpleFinSetupMessage = "Failed to sync accounts: " + ex.Message;
        }
        finally
        {
            IsSyncingSimpleFin = false;
        }
    }

    /// <summary>
    /// Creates the dialog from the mediator, the accounts, the access URL and the encryption
    /// service. It hooks both callbacks before initializing the dialog. Assigning the property
    /// raises IsAccountMappingDialogOpen through the attribute on the field. Exceptions are only
    /// written to the console.
    /// </summary>
    private async Task ShowAccountMappingDialogAsync(IReadOnlyList<Application.Banking.Records.ExternalAccount> accounts)
    {
        try
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Showing account mapping dialog for {accounts.Count} accounts, AccessUrl has value: {!string.IsNullOrEmpty(SimpleFinAccessUrl)}");

            AccountMappingDialog = new SimpleFinAccountMappingDialogViewModel(
                _mediator,
                accounts,
                SimpleFinAccessUrl,
                _encryptionService)
            {
                OnCompleted = OnAccountMappingCompleted,
                OnCancelled = OnAccountMappingCancelled
            };

            await AccountMappingDialog.InitializeAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Failed to show account mapping dialog: {ex.Message}");
        }
    }

    /// <summary>
    /// Declared async void so it can serve as the dialog's completion callback. It closes the
    /// mapping dialog. When there are accounts to sync and a sync service exists, it builds the
    /// progress dialog, fills it with the queued accounts, opens it, then awaits the sync. If the
    /// list is empty or the service is absent, closing the dialog is all it does.
    /// </summary>
    private async void OnAccountMappingCompleted(int accountsCreated, int accountsMapped, List<(string externalId, string displayName, Guid internalAccountId, Guid targetAccountId, decimal? balance)> accountsToSync)
    {
        _logger?.LogInformation(
            "[ConnectionsSettingsVM] Account mapping completed: {Created} created, {Mapped} mapped, {ToSync} to sync.",
            accountsCreated, accountsMapped, accountsToSync.Count);

        // Close the mapping dialog
        AccountMappingDialog = null;

        // Start transaction sync with progress dialog if we have accounts to sync
        if (accountsToSync.Count > 0 && _simpleFinSyncService != null)
        {
            _logger?.LogInformation(
                "[ConnectionsSettingsVM] Starting post-mapping sync with progress dialog for {Count} accounts",
                accountsToSync.Count);

            // Convert dialog ViewModel tuples to SyncAccountInfo records for the DI-resolved service
            var syncAccounts = accountsToSync
                .Select(a => new SyncAccountInfo(a.externalId, a.displayName, a.internalAccountId, a.targetAccountId, a.balance))
                .ToList();

            // Wire up progress dialog callbacks
            var callbacks = new SimpleFinSyncCallbacks
            {
                ShowProgressDialog = OnShowSyncProgressDialog,
                HideProgressDialog = OnHideSyncProgressDialog,
                OnSyncCompleted = OnSimpleFinSyncCompletedAsync
            };

            // Create progress dialog and show it immediately
            SyncProgressDialog = new SyncProgressDialogViewModel(null)
            {
                OnCompleted = OnSyncProgressCompleted
            };
            // Initialize before starting the sync so queued accounts are visible immediately
            SyncProgressDialog.Initialize(accountsToSync.Select(a => (
                a.externalId,
                a.displayName,
                a.internalAccountId)).ToList());

            // Show dialog before starting the sync service
            IsSyncProgressDialogOpen = true;

            // Sync errors appear as the setup error message. The progress dialog is still
            // completed, so its completion callback runs and the modal closes.
            try
            {
                // The dialog instance is passed to the service together with the callbacks, and
                // default is passed as the third argument. While this await is pending, the
                // service may replace or clear the dialog through ShowProgressDialog and
                // HideProgressDialog.
                var (totalNew, totalSkipped, autoLinked) = await _simpleFinSyncService.SyncAccountsAsync(
                    syncAccounts,
                    SyncProgressDialog,
                    default,
                    callbacks);

                // Mark as completed with final results - OnCompleted will be called
                // which either closes the dialog or transitions to background mode
                SyncProgressDialog.Complete();

                _logger?.LogInformation(
                    "[ConnectionsSettingsVM] Post-mapping sync complete: {New} new, {Skipped} skipped, {AutoLinked} auto-linked",
                    totalNew, totalSkipped, autoLinked);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[ConnectionsSettingsVM] Post-mapping sync failed: {Message}", ex.Message);
                HasSimpleFinSetupError = true;
                SimpleFinSetupMessage = $"Transaction sync failed: {ex.Message}";
                // The null-conditional covers the case where the hide callback has already cleared
                // the property.
                SyncProgressDialog?.Complete();
            }
        }
    }

    /// <summary>
    /// Called when the SimpleFin sync service wants to show the progress dialog.
    /// </summary>
    private void OnShowSyncProgressDialog(SyncProgressDialogViewModel progressDialog)
    {
        // Adopts a dialog supplied by the sync service and re-hooks its completion callback here,
        // so closing that instance also reaches OnSyncProgressCompleted.
        SyncProgressDialog = progressDialog;
        SyncProgressDialog.OnCompleted = OnSyncProgressCompleted;
        IsSyncProgressDialogOpen = true;
        _logger?.LogDebug("[ConnectionsSettingsVM] Sync progress dialog shown");
    }

    /// <summary>
    /// Called when the SimpleFin sync service wants to hide the progress dialog.
    /// </summary>
    private void OnHideSyncProgressDialog()
    {
        // Closes the dialog without calling OnSyncProgressCompleted, so no background status text
        // is set.
        IsSyncProgressDialogOpen = false;
        SyncProgressDialog = null;
    }

    /// <summary>
    /// Called when SimpleFin sync completes successfully. Updates the settings page's LastSync display.
    /// </summary>
    private Task OnSimpleFinSyncCompletedAsync()
    {
        _logger?.LogInformation("[ConnectionsSettingsVM] SimpleFin sync completed");
        // Stamps both the store and the property, since there is no change handler for the
        // last-sync time.
        _settingsService.SimpleFinLastSync = DateTime.UtcNow;
        SimpleFinLastSync = DateTime.UtcNow;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called when the sync progress dialog is closed.
    /// </summary>
    private void OnSyncProgressCompleted(int totalNew, int totalSkipped, bool wasCancelled)
    {
        _logger?.LogInformation(
            "[ConnectionsSettingsVM] Sync progress dialog closed: {New} new, {Skipped} skipped, cancelled={Cancelled}",
            totalNew, totalSkipped, wasCancelled);

        // The modal flag is cleared in every case. The code below decides whether the instance
        // survives as a background window.
        IsSyncProgressDialogOpen = false;

        // If a sync is still running, keep the dialog as a floating window
        // The background sync can continue running independently
        // But don't continue if the user explicitly cancelled
        if (SyncProgressDialog?.IsSyncing == true && !wasCancelled)
        {
            // A dialog that is still syncing and was not cancelled stays referenced, so its work
            // and display continue while the page shows the background text.
            IsBackgroundSyncInProgress = true;
            BackgroundSyncStatusText = "Syncing transactions in background...";
            return; // Keep dialog as floating background window
        }

        // No background activity, fully close the dialog
        SyncProgressDialog = null;
        // Otherwise the dialog is dropped. For example, 12 new transactions without a cancel give
        // "Sync complete: 12 new transactions", while a cancel leaves the text empty.
        IsBackgroundSyncInProgress = false;
        BackgroundSyncStatusText = wasCancelled ? string.Empty : $"Sync complete: {totalNew} new transactions";

        // Clear background status after a few seconds
        if (!wasCancelled)
        {
            // Clears the completion text five seconds later on the captured synchronization
            // context. FromCurrentSynchronizationContext throws if no context is present, so this
            // must run on a thread that has one. The check skips the clear if a background sync
            // has started or the text has changed in the meantime.
            _ = Task.Delay(5000).ContinueWith(_ =>
            {
                if (!IsBackgroundSyncInProgress && BackgroundSyncStatusText.StartsWith("Sync complete"))
                {
                    BackgroundSyncStatusText = string.Empty;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    /// <summary>
    /// Only drops the dialog. Nothing is synced and no stored value changes.
    /// </summary>
    private void OnAccountMappingCancelled()
    {
        Console.WriteLine("[ConnectionsSettingsVM] Account mapping cancelled.");
        AccountMappingDialog = null;
    }

    [RelayCommand]
    private void ToggleShowSnapTradeConsumerKey()
    {
        ShowSnapTradeConsumerKey = !ShowSnapTradeConsumerKey;
    }

    [RelayCommand]
    private void ToggleShowPlaidSecret()
    {
        ShowPlaidSecret = !ShowPlaidSecret;
    }

    /// <summary>
    /// Test the current SimpleFin connection
    /// </summary>
    [RelayCommand]
    private async Task TestSimpleFinConnectionAsync()
    {
        // Without a URL, the test reports NotConfigured and never sets the testing flag.
        if (string.IsNullOrWhiteSpace(SimpleFinAccessUrl))
        {
            SimpleFinStatus = SimpleFinConnectionStatus.NotConfigured;
            return;
        }

        // The status set here is not stored and lasts until the next UpdateSimpleFinStatus call
        // replaces it.
        IsTestingSimpleFin = true;
        SimpleFinStatus = SimpleFinConnectionStatus.Testing;

        try
        {
            Console.WriteLine("[ConnectionsSettingsVM] Testing SimpleFin connection...");

            var adapter = _bankConnectionFactory?.GetSetupTokenAdapter(BankProvider.SimpleFIN);
            if (adapter != null)
            {
                // Try to validate the access URL by calling the SimpleFin API
                var isValid = await adapter.ValidateAccessUrlAsync(SimpleFinAccessUrl);
                // Connected only on a positive validation, and false gives Failed. If the account
                // fetch below throws after a positive validation, the catch replaces Connected
                // with Failed.
                SimpleFinStatus = isValid
                    ? SimpleFinConnectionStatus.Connected
                    : SimpleFinConnectionStatus.Failed;

                Console.WriteLine($"[ConnectionsSettingsVM] SimpleFin test result: {isValid}");

                // If connected, get account count
                if (isValid)
                {
                    var accounts = await adapter.GetAccountsAsync(SimpleFinAccessUrl);
                    SimpleFinAccountCount = accounts.Count();
                }
            }
            else
            {
                // Fallback: basic URL format validation
                var isValid = SimpleFinAccessUrl.StartsWith("https://") &&
                              SimpleFinAccessUrl.Contains("@");
                // Without an adapter, only the shape is checked: an https prefix and an '@'.
                // Success yields Configured rather than Connected, which keeps a format check
                // apart from a validated connection.
                SimpleFinStatus = isValid
                    ? SimpleFinConnectionStatus.Configured
                    : SimpleFinConnectionStatus.Failed;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] SimpleFin test failed: {ex.Message}");
            SimpleFinStatus = SimpleFinConnectionStatus.Failed;
        }
        finally
        {
            IsTestingSimpleFin = false;
        }
    }

    /// <summary>
    /// Test the SnapTrade connection
    /// </summary>
    [RelayCommand]
    private async Task TestSnapTradeConnectionAsync()
    {
        // A blank client ID or consumer key short-circuits to NotConfigured without setting the
        // testing flag.
        if (string.IsNullOrWhiteSpace(SnapTradeClientId) || string.IsNullOrWhiteSpace(SnapTradeConsumerKey))
        {
            SnapTradeStatus = SnapTradeConnectionStatus.NotConfigured;
            return;
        }

        IsTestingSnapTrade = true;
        SnapTradeStatus = SnapTradeConnectionStatus.Testing;

        try
        {
            Console.WriteLine("[ConnectionsSettingsVM] Testing SnapTrade connection...");

            // Basic validation only
            await Task.Delay(1000); // Simulate API call

            SnapTradeStatus = !string.IsNullOrWhiteSpace(SnapTradeClientId) &&
                              !string.IsNullOrWhiteSpace(SnapTradeConsumerKey)
                ? SnapTradeConnectionStatus.Configured
                : SnapTradeConnectionStatus.Failed;

            Console.WriteLine($"[ConnectionsSettingsVM] SnapTrade test result: Configured (actual test pending)");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] SnapTrade test failed: {ex.Message}");
            SnapTradeStatus = SnapTradeConnectionStatus.Failed;
        }
        finally
        {
            IsTestingSnapTrade = false;
        }
    }

    /// <summary>
    /// Test the Plaid connection
    /// </summary>
    [RelayCommand]
    private async Task TestPlaidConnectionAsync()
    {
        // Same guard as the SnapTrade test, applied to the client ID and the secret.
        if (string.IsNullOrWhiteSpace(PlaidClientId) || string.IsNullOrWhiteSpace(PlaidSecret))
        {
            PlaidStatus = PlaidConnectionStatus.NotConfigured;
            return;
        }

        IsTestingPlaid = true;
        PlaidStatus = PlaidConnectionStatus.Testing;

        try
        {
            Console.WriteLine("[ConnectionsSettingsVM] Testing Plaid connection...");

            await Task.Delay(1000); // Simulate API call

            PlaidStatus = !string.IsNullOrWhiteSpace(PlaidClientId) && !string.IsNullOrWhiteSpace(PlaidSecret)
                ? PlaidConnectionStatus.Configured
                : PlaidConnectionStatus.Failed;

            Console.WriteLine($"[ConnectionsSettingsVM] Plaid test result: Configured (actual test pending)");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Plaid test failed: {ex.Message}");
            PlaidStatus = PlaidConnectionStatus.Failed;
        }
        finally
        {
            IsTestingPlaid = false;
        }
    }

    /// <summary>
    /// A failure to launch the browser is only written to the console. Unlike the SimpleFin website
    /// command, it shows no setup error.
    /// </summary>
    [RelayCommand]
    private void OpenSnapTradeWebsite()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://snaptrade.com/",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ConnectionsSettingsVM] Failed to open SnapTrade website: {ex.Message}");
        }
    }

    /// <summary>
    /// The three assignments run their change handlers, which store an empty client ID, an
    /// encrypted empty key and a false flag. With the flag off, the status ends as Disabled. Last
    /// sync has no handler, so it is cleared on the store directly.
    /// </summary>
    [RelayCommand]
    private void ClearSnapTradeCredentials()
    {
        SnapTradeClientId = string.Empty;
        SnapTradeConsumerKey = string.Empty;
        SnapTradeEnabled = false;
        _settingsService.SnapTradeLastSync = null;
        SnapTradeLastSync = null;
        UpdateSnapTradeStatus();
    }

    #endregion

    /// <summary>
    /// The client ID is stored as typed, while the consumer key below goes through Encrypt before
    /// it is stored.
    /// </summary>
    partial void OnSnapTradeClientIdChanged(string value)
    {
        if (_isLoading) return;
        _settingsService.SnapTradeClientId = value;
        UpdateSnapTradeStatus();
    }

    /// <summary>
    /// Re-raises the masked key, stores the encrypted value and recomputes status.
    /// </summary>
    partial void OnSnapTradeConsumerKeyChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedSnapTradeConsumerKey));
        _settingsService.SnapTradeConsumerKey = _encryptionService.Encrypt(value);
        UpdateSnapTradeStatus();
    }

    partial void OnSnapTradeEnabledChanged(bool value)
    {
        if (_isLoading) return;
        _settingsService.SnapTradeEnabled = value;
        UpdateSnapTradeStatus();
    }

    partial void OnPlaidClientIdChanged(string value)
    {
        if (_isLoading) return;
        _settingsService.PlaidClientId = value;
        UpdatePlaidStatus();
    }

    /// <summary>
    /// Follows the same pattern as the SnapTrade key: it re-raises the masked copy and stores the
    /// encrypted value.
    /// </summary>
    partial void OnPlaidSecretChanged(string value)
    {
        if (_isLoading) return;
        OnPropertyChanged(nameof(MaskedPlaidSecret));
        _settingsService.PlaidSecret = _encryptionService.Encrypt(value);
        UpdatePlaidStatus();
    }

    partial void OnPlaidEnvironmentChanged(string value)
    {
        // Only stores the value. The environment plays no part in PlaidStatus.
        if (_isLoading) return;
        _settingsService.PlaidEnvironment = value;
    }

    partial void OnPlaidEnabledChanged(bool value)
    {
        if (_isLoading) return;
        _settingsService.PlaidEnabled = value;
        UpdatePlaidStatus();
    }

    // Amazon settings change handlers
    partial void OnAmazonAutoMatchThresholdChanged(int value)
    {
        // Each Amazon handler saves the whole group, not just its own value. Without the loading
        // check, the first assignment in LoadAmazonSettings would write the not-yet-loaded
        // defaults over the stored values, such as 7 tolerance days over a stored value.
        if (_isLoading) return;
        SaveAmazonSettingsToPreferences();
    }

    partial void OnAmazonDateToleranceDaysChanged(int value)
    {
        if (_isLoading) return;
        SaveAmazonSettingsToPreferences();
    }

    partial void OnAmazonExcludeAWSChanged(bool value)
    {
        if (_isLoading) return;
        SaveAmazonSettingsToPreferences();
    }

    partial void OnAmazonExcludePrimeChanged(bool value)
    {
        if (_isLoading) return;
        SaveAmazonSettingsToPreferences();
    }

    partial void OnAmazonAutoCreateSplitsChanged(bool value)
    {
        if (_isLoading) return;
        SaveAmazonSettingsToPreferences();
    }
}
