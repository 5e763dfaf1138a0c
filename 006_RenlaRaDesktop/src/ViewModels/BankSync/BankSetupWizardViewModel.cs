/*
 * Runs a four-step wizard that links a bank through a Plaid link window or a SimpleFin setup
 * token, lets the user choose which discovered accounts to sync and how to map them, then saves
 * the connection and imports transactions. A successful connection on step 1 fills
 * DiscoveredAccounts, tries to match each account against ExistingAccounts, and keeps the
 * provider's access token or access URL in a private field. On step 2, Next moves to step 3 and
 * runs StartSyncAsync. That method reads the stored credential, sends the create-connection
 * command through the scoped mediator, and uses the returned connection id for the transaction
 * sync and the investment sync. Changing CurrentStep or SelectedProvider raises notifications for
 * the properties derived from them, and a provider change clears step 1 progress. WizardCompleted
 * and WizardCancelled let the host react to the final buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Investments.Commands.SyncInvestments;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.BankSync;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// ViewModel for the bank sync setup wizard (4 steps).
/// Supports both Plaid and SimpleFin connection providers.
/// </summary>
public partial class BankSetupWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Null when built through the two-argument or parameterless constructors; each Plaid and
    /// SimpleFin path checks it and then either reports an error or returns.
    /// </summary>
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    /// <summary>
    /// Sends the account list query and the create, sync and investment commands; the parameterless
    /// constructor leaves it null.
    /// </summary>
    private readonly IScopedMediator? _scopedMediator;
    /// <summary>
    /// Optional; when null, an existing SimpleFin setup is never detected and the access URL is not
    /// persisted after a sync.
    /// </summary>
    private readonly IDesktopSettingsService? _settingsService;
    private readonly IApiKeyEncryptionService? _encryptionService;
    /// <summary>
    /// Filled only after a successful public token exchange; StartSyncAsync sends it as the
    /// connection credential when the Plaid flow is selected.
    /// </summary>
    private string? _plaidAccessToken;
    /// <summary>
    /// Filled from the SimpleFin exchange result; StartSyncAsync sends it instead of the Plaid
    /// token, and after a successful sync it is written to settings.
    /// </summary>
    private string? _simpleFinAccessUrl;
    /// <summary>
    /// Null for a new connection; SetUpdateMode fills it and OpenPlaidAsync passes it to the link
    /// view model on every attempt.
    /// </summary>
    private string? _existingAccessTokenForUpdate;

    [ObservableProperty]
    private bool _isReauthMode;

    /// <summary>
    /// The connection ID being re-authenticated (set in reauth mode).
    /// </summary>
    public Guid? ReauthConnectionId { get; set; }

    /// <summary>
    /// One-based step index from 1 to 4; OnCurrentStepChanged raises every property derived from
    /// it.
    /// </summary>
    [ObservableProperty]
    private int _currentStep = 1;

    /// <summary>
    /// Set only after a SimpleFin exchange or Plaid account load succeeds and cleared when the
    /// provider changes; it is the only condition for leaving step 1.
    /// </summary>
    [ObservableProperty]
    private bool _step1Completed;

    [ObservableProperty]
    private bool _step2Completed;

    /// <summary>
    /// Assigning a different value runs OnSelectedProviderChanged, which resets step 1; the
    /// attached notifications refresh the flow flags that depend on it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSimpleFinFlow))]
    [NotifyPropertyChangedFor(nameof(IsPlaidFlow))]
    [NotifyPropertyChangedFor(nameof(ShowProviderSelection))]
    private BankProvider _selectedProvider;

    /// <summary>
    /// SimpleFin setup token URL input.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnectSimpleFin))]
    private string _simpleFinSetupToken = string.Empty;

    /// <summary>
    /// True while the SimpleFin exchange is awaited, which turns CanConnectSimpleFin false for that
    /// time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnectSimpleFin))]
    private bool _isConnectingSimpleFin;

    [ObservableProperty]
    private string _simpleFinStatusMessage = "Paste your SimpleFin setup token URL to connect";

    [ObservableProperty]
    private bool _hasSimpleFinError;

    [ObservableProperty]
    private string? _simpleFinErrorMessage;

    /// <summary>
    /// Whether SimpleFin is already configured and warning should be shown.
    /// </summary>
    [ObservableProperty]
    private bool _isSimpleFinAlreadyConfigured;

    /// <summary>
    /// Warning message shown when SimpleFin is already configured.
    /// </summary>
    [ObservableProperty]
    private string _simpleFinAlreadyConfiguredWarning = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenPlaid))]
    private bool _isInitializingPlaid;

    /// <summary>
    /// Set by InitializePlaid once a Plaid link adapter is found, and cleared by SetPlaidError, so
    /// any Plaid error turns CanOpenPlaid off until InitializePlaid runs again.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenPlaid))]
    private bool _isPlaidReady;

    /// <summary>
    /// True from the start of OpenPlaidAsync until its finally block; CanOpenPlaid reads it.
    /// </summary>
    [ObservableProperty]
    private bool _isBrowserOpen;

    [ObservableProperty]
    private string _plaidStatusMessage = "Click 'Connect Bank' to begin";

    /// <summary>
    /// Set true after a successful connection in either the Plaid or the SimpleFin flow.
    /// </summary>
    [ObservableProperty]
    private bool _plaidConnectionSucceeded;

    [ObservableProperty]
    private string? _institutionName;

    /// <summary>
    /// Taken from the Plaid link result, or generated per connection in the SimpleFin flow; when it
    /// is still null at save time, StartSyncAsync sends a new GUID string.
    /// </summary>
    public string? InstitutionId { get; private set; }

    [ObservableProperty]
    private string? _plaidErrorMessage;

    [ObservableProperty]
    private bool _hasPlaidError;

    /// <summary>
    /// Rebuilt by each successful connection. Each item's EnableSyncChanged is wired to refresh
    /// CanGoNext, and StartSyncAsync only uses items whose EnableSync is set.
    /// </summary>
    public ObservableCollection<DiscoveredAccountViewModel> DiscoveredAccounts { get; } = new();
    /// <summary>
    /// After a load, the first entry is the create-new option with a null Id; auto-matching skips
    /// it and unmatched accounts preselect it.
    /// </summary>
    public ObservableCollection<ExistingAccountOption> ExistingAccounts { get; } = new();

    [ObservableProperty]
    private int _syncProgress;

    [ObservableProperty]
    private string _syncStatusText = string.Empty;

    /// <summary>
    /// One entry per account enabled for sync, in DiscoveredAccounts order; the sync writes
    /// progress states and split transaction counts into these entries.
    /// </summary>
    public ObservableCollection<AccountSyncStatusViewModel> AccountSyncStatuses { get; } = new();

    [ObservableProperty]
    private int _totalTransactionsImported;

    /// <summary>
    /// Built at the end of a sync from AccountSyncStatuses, one row per synced account.
    /// </summary>
    public ObservableCollection<SyncResultViewModel> SyncResults { get; } = new();

    /// <summary>
    /// Raised by both GoToDashboard and ViewAccounts; the host decides what each button leads to.
    /// </summary>
    public event EventHandler? WizardCompleted;
    public event EventHandler? WizardCancelled;

    public bool IsStep1 => CurrentStep == 1;
    public bool IsStep2 => CurrentStep == 2;
    public bool IsStep3 => CurrentStep == 3;
    public bool IsStep4 => CurrentStep == 4;

    /// <summary>
    /// True when SimpleFin provider is selected.
    /// </summary>
    public bool IsSimpleFinFlow => SelectedProvider == BankProvider.SimpleFIN;

    /// <summary>
    /// True when Plaid provider is selected.
    /// </summary>
    public bool IsPlaidFlow => SelectedProvider == BankProvider.Plaid;

    /// <summary>
    /// True when multiple providers are available for selection.
    /// </summary>
    public bool ShowProviderSelection => _bankConnectionFactory != null &&
        _bankConnectionFactory.GetAvailableProviders().Count() > 1;

    /// <summary>
    /// True when SimpleFin connect button should be enabled.
    /// </summary>
    public bool CanConnectSimpleFin => !string.IsNullOrWhiteSpace(SimpleFinSetupToken) && !IsConnectingSimpleFin;
    /// <summary>
    /// Needs an adapter found by InitializePlaid, no initialization in progress and no link window
    /// open.
    /// </summary>
    public bool CanOpenPlaid => IsPlaidReady && !IsInitializingPlaid && !IsBrowserOpen;

    /// <summary>
    /// Back is offered only on step 2; step 1 has nothing before it, and steps 3 and 4 follow the
    /// start of the sync.
    /// </summary>
    public bool CanGoBack => CurrentStep > 1 && CurrentStep < 3;
    /// <summary>
    /// Step 1 needs a finished connection and step 2 needs at least one account with EnableSync;
    /// steps 3 and 4 never enable Next, because the sync moves to step 4 by itself.
    /// </summary>
    public bool CanGoNext => CurrentStep switch
    {
        1 => Step1Completed,
        2 => DiscoveredAccounts.Any(a => a.EnableSync),
        _ => false
    };

    /// <summary>
    /// Next on step 2 starts the sync, so its label changes there.
    /// </summary>
    public string NextButtonText => CurrentStep == 2 ? "Start Sync" : "Next";

    /// <summary>
    /// Starts InitializeAsync without awaiting it, so the default provider, the account list and
    /// Plaid readiness are filled in after the constructor returns; bankSyncService is not kept.
    /// </summary>
    public BankSetupWizardViewModel(
        IBankSyncService bankSyncService,
        IBankConnectionFactory bankConnectionFactory,
        IScopedMediator scopedMediator,
        IDesktopSettingsService? settingsService = null,
        IApiKeyEncryptionService? encryptionService = null)
    {
        _bankConnectionFactory = bankConnectionFactory;
        _scopedMediator = scopedMediator;
        _settingsService = settingsService;
        _encryptionService = encryptionService;
        _ = InitializeAsync();
    }

    /// <summary>
    /// Leaves the connection factory null, so provider actions report an error or do nothing; the
    /// account list load starts without being awaited.
    /// </summary>
    public BankSetupWizardViewModel(IBankSyncService bankSyncService, IScopedMediator scopedMediator)
    {
        _scopedMediator = scopedMediator;
        LoadExistingAccountsAsync();
    }

    /// <summary>
    /// Leaves every dependency null and loads nothing, so ExistingAccounts stays empty.
    /// </summary>
    public BankSetupWizardViewModel()
    {
        _scopedMediator = null;
    }

    /// <summary>
    /// Setting the default provider runs OnSelectedProviderChanged only when it differs from the
    /// field's initial value. Existing accounts load before anything else so they are ready for
    /// matching when a connection finishes.
    /// </summary>
    private async Task InitializeAsync()
    {
        if (_bankConnectionFactory != null)
        {
            SelectedProvider = _bankConnectionFactory.DefaultProvider;
        }

        await LoadExistingAccountsAsync();

        // Check if SimpleFin is already configured
        CheckExistingSimpleFinConfiguration();

        // Covers a default provider equal to the field's initial value, which raises no change
        // handler; when the handler did run for Plaid, calling InitializePlaid again only sets the
        // same flags.
        if (IsPlaidFlow)
        {
            InitializePlaid();
        }

        // Raised by hand because ShowProviderSelection depends on the factory, and the
        // notification tied to SelectedProvider is skipped when the provider did not change.
        OnPropertyChanged(nameof(ShowProviderSelection));
    }

    /// <summary>
    /// Check if SimpleFin is already configured in settings and show warning if needed.
    /// </summary>
    private void CheckExistingSimpleFinConfiguration()
    {
        // Only checks that a stored access URL is present, not whether it still works.
        if (_settingsService != null && !string.IsNullOrEmpty(_settingsService.SimpleFinAccessUrl))
        {
            IsSimpleFinAlreadyConfigured = true;
            SimpleFinAlreadyConfiguredWarning = 
                "SimpleFin is already configured. Entering a new setup token will invalidate your current connection and require re-linking all accounts.";
        }
        else
        {
            IsSimpleFinAlreadyConfigured = false;
            SimpleFinAlreadyConfiguredWarning = string.Empty;
        }
    }

    /// <summary>
    /// Only checks that a Plaid link adapter can be obtained; on failure SetPlaidError also clears
    /// IsPlaidReady.
    /// </summary>
    private void InitializePlaid()
    {
        if (_bankConnectionFactory == null)
        {
            SetPlaidError("Bank connection service not available.");
            return;
        }

        var adapter = _bankConnectionFactory.GetLinkFlowAdapter(BankProvider.Plaid);
        if (adapter == null)
        {
            SetPlaidError("Plaid is not configured. Please check your settings.");
            return;
        }

        IsPlaidReady = true;
        PlaidStatusMessage = "Click 'Connect Bank' to securely link your accounts";
    }

    /// <summary>
    /// Put wizard into update mode with existing access token (for reauth flow).
    /// </summary>
    public void SetUpdateMode(string existingAccessToken)
    {
        // OpenPlaidAsync passes this token into every later link session; ReauthConnectionId is
        // not set here.
        _existingAccessTokenForUpdate = existingAccessToken;
        IsReauthMode = true;
        PlaidStatusMessage = "Click 'Connect Bank' to re-authenticate your account";
    }

    private async Task LoadExistingAccountsAsync()
    {
        // Clearing first keeps repeated loads from duplicating entries, and the create-new entry
        // is added before the query so it is present even if the query fails.
        ExistingAccounts.Clear();
        ExistingAccounts.Add(new ExistingAccountOption { Id = null, Name = "Create new account" });

        try
        {
            // Any exception from the query is swallowed, which leaves only the create-new entry.
            var accounts = await _scopedMediator!.Send(new GetAllAccountsQuery(false, false));
            foreach (var account in accounts)
            {
                ExistingAccounts.Add(new ExistingAccountOption
                {
                    Id = account.Id,
                    Name = account.Name,
                    Type = account.AccountType,
                    Balance = account.CurrentBalance
                });
            }
        }
        catch { }
    }

    /// <summary>
    /// Select a bank provider (Plaid or SimpleFin).
    /// </summary>
    [RelayCommand]
    private void SelectProvider(string providerName)
    {
        // Names that do not parse to a BankProvider are ignored; this overload of Enum.TryParse
        // matches names case-sensitively.
        if (Enum.TryParse<BankProvider>(providerName, out var provider))
        {
            SelectedProvider = provider;
        }
    }

    [RelayCommand]
    private void OpenSimpleFinWebsite()
    {
        try
        {
            // A fixed portal address is used when no adapter or portal URL is available.
            var setupTokenAdapter = _bankConnectionFactory?.GetSetupTokenAdapter(BankProvider.SimpleFIN);
            var url = setupTokenAdapter?.SetupPortalUrl ?? "https://beta-bridge.simplefin.org/";
            // UseShellExecute makes the operating system open the URL with its default handler
            // instead of starting it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // Ignore errors opening browser
        }
    }

    /// <summary>
    /// Connect to SimpleFin using the provided setup token.
    /// </summary>
    [RelayCommand]
    private async Task ConnectSimpleFinAsync()
    {
        // The checks run in order: an empty token, then a missing factory, then a missing
        // SimpleFin adapter, and each one stops with an error before any network call.
        if (string.IsNullOrWhiteSpace(SimpleFinSetupToken))
        {
            SetSimpleFinError("Please paste your SimpleFin setup token URL.");
            return;
        }

        if (_bankConnectionFactory == null)
        {
            SetSimpleFinError("Bank connection service not available.");
            return;
        }

        var setupTokenAdapter = _bankConnectionFactory.GetSetupTokenAdapter(BankProvider.SimpleFIN);
        if (setupTokenAdapter == null)
        {
            SetSimpleFinError("SimpleFin is not available.");
            return;
        }

        try
        {
            IsConnectingSimpleFin = true;
            // The previous error flag is cleared before the await so it no longer shows while the
            // new attempt runs.
            HasSimpleFinError = false;
            SimpleFinStatusMessage = "Connecting to SimpleFin...";

            var result = await setupTokenAdapter.ExchangeSetupTokenAsync(SimpleFinSetupToken);

            if (!result.Success)
            {
                SetSimpleFinError(result.ErrorMessage ?? "Failed to connect to SimpleFin");
                return;
            }

            // Save the access URL for later use during sync
            _simpleFinAccessUrl = result.AccessUrl;

            // Clears earlier results so a second successful exchange replaces the list instead of
            // adding to it.
            DiscoveredAccounts.Clear();
            // A null account list gives zero accounts, which still completes step 1 but leaves
            // Next disabled on step 2.
            foreach (var account in result.DiscoveredAccounts ?? [])
            {
                var vm = new DiscoveredAccountViewModel(new DiscoveredBankAccount
                {
                    ExternalId = account.ExternalId,
                    Name = account.Name,
                    InstitutionName = account.InstitutionName ?? "SimpleFin",
                    AccountType = account.AccountType,
                    MaskedNumber = account.MaskedNumber ?? "",
                    Balance = account.Balance,
                    Currency = account.Currency
                });
                // Lets each account's sync toggle refresh CanGoNext.
                vm.EnableSyncChanged += OnEnableSyncChanged;

                // Auto-match existing accounts by name or masked number
                var matched = ExistingAccounts.FirstOrDefault(e =>
                    e.Id != null && (e.Name?.Equals(account.Name, StringComparison.OrdinalIgnoreCase) == true ||
                    (!string.IsNullOrEmpty(account.MaskedNumber) && e.Name?.Contains(account.MaskedNumber) == true)));

                // An existing account matches when its name equals the discovered name ignoring
                // case, or contains the masked number; for example, a discovered account with mask
                // "1234" matches an existing "Checking 1234". The first match in list order wins,
                // and the create-new entry is skipped because its Id is null.
                if (matched != null)
                {
                    vm.SelectedExistingAccount = matched;
                    vm.LinkOption = AccountLinkOption.LinkToExisting;
                }
                else
                {
                    // Unmatched accounts preselect the first entry, which is the create-new option
                    // once accounts have loaded.
                    vm.SelectedExistingAccount = ExistingAccounts.FirstOrDefault();
                    vm.LinkOption = AccountLinkOption.CreateNew;
                }

                DiscoveredAccounts.Add(vm);
            }

            // Uses the first account's institution name, which the loop above already set to
            // "SimpleFin" when the provider gave none.
            InstitutionName = DiscoveredAccounts.FirstOrDefault()?.InstitutionName ?? "SimpleFin";
            // Produces a new id for each connection, such as "simplefin-" followed by 32 hex
            // digits, because the "N" format drops the hyphens.
            InstitutionId = $"simplefin-{Guid.NewGuid():N}";
            Step1Completed = true;
            PlaidConnectionSucceeded = true;
            SimpleFinStatusMessage = $"Connected! Found {DiscoveredAccounts.Count} account(s).";

            // Step1Completed has no notification for CanGoNext, so it is raised by hand.
            OnPropertyChanged(nameof(CanGoNext));
        }
        catch (Exception ex)
        {
            SetSimpleFinError($"Connection failed: {ex.Message}");
        }
        finally
        {
            // Runs on every exit, including the early return after a failed result, so the connect
            // button comes back.
            IsConnectingSimpleFin = false;
        }
    }

    /// <summary>
    /// Set SimpleFin error state.
    /// </summary>
    private void SetSimpleFinError(string message)
    {
        // Leaves IsConnectingSimpleFin alone; ConnectSimpleFinAsync resets it in its finally
        // block.
        HasSimpleFinError = true;
        SimpleFinErrorMessage = message;
        SimpleFinStatusMessage = "Error occurred";
    }

    /// <summary>
    /// Persist SimpleFin access URL to settings so it survives app restarts.
    /// </summary>
    private void SaveSimpleFinAccessUrlToSettings(string accessUrl)
    {
        // Without a settings service the access URL is not saved and exists only in this view
        // model.
        if (_settingsService == null)
        {
            return;
        }
        
        // Exceptions are swallowed because this runs inside the sync's try block, where a throw
        // would turn a completed sync into a reported failure.
        try
        {
            // The URL is stored as given when no encryption service was supplied.
            var encrypted = _encryptionService?.Encrypt(accessUrl) ?? accessUrl;
            _settingsService.SimpleFinAccessUrl = encrypted;
            _settingsService.SimpleFinEnabled = true;
            // Stamped with the current UTC time, since this method is only called after a
            // successful sync.
            _settingsService.SimpleFinLastSync = DateTime.UtcNow;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Set the error message for the selected bank provider.
    /// </summary>
    private void SetProviderError(string message)
    {
        // Lets the shared sync code put its errors into the error properties of whichever flow is
        // selected.
        if (IsSimpleFinFlow)
        {
            SetSimpleFinError(message);
        }
        else
        {
            SetPlaidError(message);
        }
    }

    /// <summary>
    /// None of these properties has a backing field, so each one is raised by hand whenever the
    /// step changes.
    /// </summary>
    partial void OnCurrentStepChanged(int value)
    {
        OnPropertyChanged(nameof(IsStep1));
        OnPropertyChanged(nameof(IsStep2));
        OnPropertyChanged(nameof(IsStep3));
        OnPropertyChanged(nameof(IsStep4));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(CanGoNext));
        OnPropertyChanged(nameof(NextButtonText));
    }

    /// <summary>
    /// Runs only when the value actually changes. The stored Plaid token and SimpleFin URL are
    /// kept; StartSyncAsync chooses between them by the current provider.
    /// </summary>
    partial void OnSelectedProviderChanged(BankProvider value)
    {
        // Reset state when provider changes
        Step1Completed = false;
        DiscoveredAccounts.Clear();
        HasPlaidError = false;
        HasSimpleFinError = false;

        // If switching to Plaid, initialize it
        if (value == BankProvider.Plaid)
        {
            InitializePlaid();
        }
        else if (value == BankProvider.SimpleFIN)
        {
            SimpleFinStatusMessage = "Paste your SimpleFin setup token URL to connect";
        }

        OnPropertyChanged(nameof(CanGoNext));
    }

    [RelayCommand]
    private void GoBack()
    {
        // Repeats the CanGoBack check so that calling the command directly cannot move below step
        // 2.
        if (CanGoBack)
            CurrentStep--;
    }

    [RelayCommand]
    private async Task GoNextAsync()
    {
        // Step 1 advances only after a connection succeeds. Step 2 marks itself done, moves to
        // step 3 and then runs the whole sync inside this command. Any other step does nothing.
        switch (CurrentStep)
        {
            case 1 when Step1Completed:
                CurrentStep = 2;
                break;
            case 2:
                Step2Completed = true;
                CurrentStep = 3;
                await StartSyncAsync();
                break;
        }
    }

    /// <summary>
    /// Open the Plaid Link flow in an embedded browser.
    /// </summary>
    [RelayCommand]
    private async Task OpenPlaidAsync()
    {
        // Returns without changing any status when no factory exists.
        if (_bankConnectionFactory == null) return;

        // Set before the try so the finally block clears it on every outcome.
        IsBrowserOpen = true;
        PlaidStatusMessage = "Opening secure bank connection...";
        HasPlaidError = false;

        try
        {
            var plaidVm = new PlaidLinkViewModel(_bankConnectionFactory);
            // Each attempt gets its own profile name, "renlara-" plus 32 hex digits, which is
            // passed to the link view model.
            var profileName = $"renlara-{Guid.NewGuid():N}";

            await plaidVm.InitializeAsync(profileName, _existingAccessTokenForUpdate);

            // Create and show the Plaid Link window
            var window = new RenlaRa.Desktop.Views.BankSync.PlaidLinkWindow
            {
                DataContext = plaidVm
            };

            // The dialog can be closed by the link view model's Closed event. Using TrySetResult
            // keeps a second signal harmless. If the window is closed some other way, it counts
            // as a cancellation.
            var tcs = new TaskCompletionSource<bool>();
            window.Closed += (_, _) => tcs.TrySetResult(false);
            // The result is set before the window closes, so when the window's own Closed handler
            // fires afterwards the task is already complete and its false is ignored.
            plaidVm.Closed += (_, success) =>
            {
                tcs.TrySetResult(success);
                window.Close();
            };

            // Show as modal dialog if possible, otherwise just show
            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            // With a main window the modal dialog is awaited until it closes; without one, Show
            // returns at once and the await on the task below does the waiting.
            if (mainWindow != null)
            {
                await window.ShowDialog(mainWindow);
            }
            else
            {
                window.Show();
            }

            var success = await tcs.Task;
            // A success signal without a public token counts as a cancellation.
            if (success && !string.IsNullOrEmpty(plaidVm.PublicToken))
            {
                // Set before the exchange because ExchangeTokenAndLoadAccountsAsync copies
                // InstitutionName into every discovered account.
                InstitutionName = plaidVm.InstitutionName;
                InstitutionId = plaidVm.InstitutionId;

                await ExchangeTokenAndLoadAccountsAsync(plaidVm.PublicToken);
            }
            else
            {
                PlaidStatusMessage = "Connection cancelled. Click 'Connect Bank' to try again.";
            }
        }
        catch (Exception ex)
        {
            SetPlaidError($"Failed to connect: {ex.Message}");
        }
        finally
        {
            // Cleared on every exit path, including thrown failures.
            IsBrowserOpen = false;
        }
    }

    private async Task ExchangeTokenAndLoadAccountsAsync(string publicToken)
    {
        // Repeats the factory and token checks because this method can also be reached without
        // going through OpenPlaidAsync's own check.
        if (_bankConnectionFactory == null || string.IsNullOrEmpty(publicToken))
        {
            SetPlaidError("Invalid state - missing token or factory");
            return;
        }

        try
        {
            PlaidStatusMessage = "Exchanging token and loading accounts...";

            var adapter = _bankConnectionFactory.GetLinkFlowAdapter(BankProvider.Plaid);
            if (adapter == null)
            {
                SetPlaidError("Plaid adapter not available");
                return;
            }

            var result = await adapter.ExchangePublicTokenAsync(publicToken);
            if (!result.Success)
            {
                SetPlaidError(result.ErrorMessage ?? "Failed to exchange token");
                return;
            }

            // Kept for StartSyncAsync and used right away to list the accounts.
            _plaidAccessToken = result.AccessToken;

            var discoveredAccounts = await adapter.GetAccountsAsync(_plaidAccessToken);

            // Clears earlier results so a repeated link replaces the list instead of adding to it.
            DiscoveredAccounts.Clear();
            foreach (var account in discoveredAccounts)
            {
                var vm = new DiscoveredAccountViewModel(new DiscoveredBankAccount
                {
                    ExternalId = account.ExternalId,
                    Name = account.Name,
                    InstitutionName = InstitutionName ?? "Unknown",
                    AccountType = account.AccountType,
                    MaskedNumber = account.MaskedNumber ?? "",
                    Balance = account.Balance,
                    Currency = account.Currency
                });
                vm.EnableSyncChanged += OnEnableSyncChanged;

                // Same matching as the SimpleFin flow: a case-insensitive name match, or a name
                // that contains the mask; the first match wins and the null-Id entry is skipped.
                var matched = ExistingAccounts.FirstOrDefault(e =>
                    e.Id != null && (e.Name?.Equals(account.Name, StringComparison.OrdinalIgnoreCase) == true ||
                    (!string.IsNullOrEmpty(account.MaskedNumber) && e.Name?.Contains(account.MaskedNumber) == true)));
                if (matched != null)
                {
                    vm.SelectedExistingAccount = matched;
                    vm.LinkOption = AccountLinkOption.LinkToExisting;
                }
                else
                {
                    vm.SelectedExistingAccount = ExistingAccounts.FirstOrDefault();
                    vm.LinkOption = AccountLinkOption.CreateNew;
                }

                DiscoveredAccounts.Add(vm);
            }

            PlaidConnectionSucceeded = true;
            Step1Completed = true;
            PlaidStatusMessage = $"Connected to {InstitutionName}! Found {DiscoveredAccounts.Count} account(s).";

            // Raised by hand because Step1Completed does not notify CanGoNext.
            OnPropertyChanged(nameof(CanGoNext));
        }
        catch (Exception ex)
        {
            // Exchange and account-loading errors are caught here, so OpenPlaidAsync's catch never
            // sees them.
            SetPlaidError($"Failed to load accounts: {ex.Message}");
        }
    }

    /// <summary>
    /// Also clears IsPlaidReady, so CanOpenPlaid stays false until InitializePlaid runs again after
    /// a provider change to Plaid.
    /// </summary>
    private void SetPlaidError(string message)
    {
        HasPlaidError = true;
        PlaidErrorMessage = message;
        PlaidStatusMessage = "Error occurred";
        IsPlaidReady = false;
    }

    private void OnEnableSyncChanged(object? sender, EventArgs e)
    {
        // Keeps the Next button on step 2 in step with the sync toggles.
        OnPropertyChanged(nameof(CanGoNext));
    }

    private async Task StartSyncAsync()
    {
        SyncProgress = 0;
        SyncStatusText = "Starting sync...";
        AccountSyncStatuses.Clear();

        // Built before the try so the waiting entries are shown even if saving the connection
        // fails.
        foreach (var account in DiscoveredAccounts.Where(a => a.EnableSync))
        {
            AccountSyncStatuses.Add(new AccountSyncStatusViewModel
            {
                AccountName = account.Name,
                Status = AccountSyncProgress.Waiting
            });
        }

        try
        {
            SyncStatusText = "Saving bank connection...";
            SyncProgress = 10;

            // Subtype comes from the lower-cased type: "Checking" gives "checking", both "Credit"
            // and "Credit Card" give "credit card", and anything else, such as "investment", gives
            // null. Linked accounts carry the chosen existing Id, and accounts set to create new
            // carry their own name as the new account name.
            var accountMappings = DiscoveredAccounts
                .Where(a => a.EnableSync)
                .Select(a => new BankAccountMappingDto(
                    ExternalAccountId: a.ExternalId,
                    AccountName: a.Name,
                    AccountType: a.AccountType,
                    Subtype: a.AccountType.ToLowerInvariant() switch
                    {
                        "checking" => "checking",
                        "savings" => "savings",
                        "credit card" or "credit" => "credit card",
                        _ => null
                    },
                    Mask: a.MaskedNumber,
                    CurrencyCode: a.Currency,
                    Balance: a.Balance,
                    InternalAccountId: a.LinkOption == AccountLinkOption.LinkToExisting
                        ? a.SelectedExistingAccount?.Id
                        : null,
                    CreateNewAccount: a.LinkOption == AccountLinkOption.CreateNew,
                    NewAccountName: a.LinkOption == AccountLinkOption.CreateNew ? a.Name : null,
                    EnableSync: a.EnableSync
                ))
                .ToList();

            // For SimpleFin, use the access URL; for Plaid, use the access token
            var accessTokenOrUrl = IsSimpleFinFlow ? _simpleFinAccessUrl : _plaidAccessToken;
            // Only the credential of the selected provider is used; when it is empty, nothing is
            // saved.
            if (string.IsNullOrEmpty(accessTokenOrUrl))
            {
                SetProviderError("No access token available. Please reconnect.");
                SyncStatusText = "No access token";
                return;
            }

            // Falls back to "Unknown Bank" and a new GUID string when the connection never set a
            // name or id.
            var createCommand = new CreateBankConnectionCommand(
                AccessToken: accessTokenOrUrl,
                InstitutionName: InstitutionName ?? "Unknown Bank",
                InstitutionId: InstitutionId ?? Guid.NewGuid().ToString(),
                AccountMappings: accountMappings,
                Provider: SelectedProvider
            );

            var createResult = await _scopedMediator.Send(createCommand);

            // Stops before any sync when saving the connection fails.
            if (!createResult.Success)
            {
                SetProviderError($"Failed to save bank connection: {createResult.ErrorMessage}");
                SyncStatusText = "Failed to save connection";
                return;
            }

            SyncProgress = 30;
            SyncStatusText = "Bank connection saved. Syncing transactions...";

            // Assumes a successful create result always carries a connection id.
            var syncCommand = new SyncBankTransactionsCommand(ConnectionId: createResult.ConnectionId!.Value);

            var syncResult = await _scopedMediator.Send(syncCommand);

            // The transaction sync has already finished as one call, so this loop only moves each
            // status through Syncing and Complete with a 200 ms pause, filling progress from 30 to
            // 90. With 4 accounts, the first shows 30 + (int)(0.5/4*60) = 37, then 45, and the
            // last ends at 90; with none, the loop is skipped.
            var total = AccountSyncStatuses.Count;
            for (var i = 0; i < total; i++)
            {
                var status = AccountSyncStatuses[i];
                status.Status = AccountSyncProgress.Syncing;
                SyncStatusText = $"Processing {status.AccountName}...";
                SyncProgress = 30 + (int)((i + 0.5) / total * 60);
                await Task.Delay(200);
                status.Status = AccountSyncProgress.Complete;
                SyncProgress = 30 + (int)((i + 1.0) / total * 60);
            }

            // Set directly so progress also reaches 90 when no account statuses exist.
            SyncProgress = 90;
            if (syncResult.Success)
            {
                SyncStatusText = $"Sync complete! {syncResult.NewTransactions} new transactions imported.";
                TotalTransactionsImported = syncResult.NewTransactions;
                // NewTransactions is split evenly across accounts, and the remainder goes one each
                // to the first accounts: 10 over 3 gives 4, 3, 3. With zero accounts both values
                // are 0, which avoids dividing by zero.
                var perAccount = total > 0 ? syncResult.NewTransactions / total : 0;
                var remainder = total > 0 ? syncResult.NewTransactions % total : 0;
                foreach (var s in AccountSyncStatuses)
                {
                    s.TransactionCount = perAccount + (remainder-- > 0 ? 1 : 0);
                }

                // Persist SimpleFin access URL to settings so it survives app restarts
                if (IsSimpleFinFlow && !string.IsNullOrEmpty(_simpleFinAccessUrl) && _settingsService != null)
                {
                    // Saved only after a successful sync, so a failed sync leaves any stored
                    // SimpleFin settings as they were.
                    SaveSimpleFinAccessUrlToSettings(_simpleFinAccessUrl);
                }
            }
            else
            {
                // The investment step below still runs after a failed transaction sync.
                SyncStatusText = $"Sync completed with errors: {syncResult.ErrorMessage}";
            }

            // Check for investment accounts and sync holdings/transactions
            if (DiscoveredAccounts
                .Where(a => a.EnableSync)
                .Any(a => a.AccountType.Equals("investment", StringComparison.OrdinalIgnoreCase) ||
                          a.AccountType.Equals("brokerage", StringComparison.OrdinalIgnoreCase)))
            {
                // Reached only when an enabled account's type is "investment" or "brokerage" in
                // any letter case; the two null arguments go to SyncInvestmentsCommand as given.
                SyncStatusText = "Syncing investment holdings and transactions...";
                SyncProgress = 92;

                var investmentSyncCommand = new SyncInvestmentsCommand(ConnectionId: createResult.ConnectionId!.Value, null, null);
                var investmentSyncResult = await _scopedMediator.Send(investmentSyncCommand);

                // Investment transactions are added to the total only on success; on failure the
                // total keeps only the bank transaction count.
                if (investmentSyncResult.Success)
                {
                    SyncStatusText = $"Investment sync complete! {investmentSyncResult.HoldingsProcessed} holdings, {investmentSyncResult.TransactionsAdded} transactions.";
                    TotalTransactionsImported += investmentSyncResult.TransactionsAdded;
                }
            }

            SyncProgress = 100;

            // Every row takes the transaction sync's overall Success, not a per-account outcome.
            SyncResults.Clear();
            foreach (var status in AccountSyncStatuses)
            {
                SyncResults.Add(new SyncResultViewModel
                {
                    AccountName = status.AccountName,
                    TransactionCount = status.TransactionCount,
                    Success = syncResult.Success
                });
            }

            // Keeps the finished progress on screen for half a second before switching to the
            // results step.
            await Task.Delay(500);
            CurrentStep = 4;
        }
        catch (Exception ex)
        {
            // Adds one level of inner exception, in the form "outer -> inner"; after a failure the
            // wizard stays on step 3, where Back and Next are both disabled.
            var innerMsg = ex.InnerException != null 
                ? $"{ex.Message} -> {ex.InnerException.Message}" 
                : ex.Message;
            SetProviderError($"Sync failed: {innerMsg}");
            SyncStatusText = $"Sync failed: {innerMsg}";
        }
    }

    [RelayCommand]
    private void GoToDashboard()
    {
        // Raises the same event as ViewAccounts; the two commands do not differ here.
        WizardCompleted?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void ViewAccounts()
    {
        WizardCompleted?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Cancel()
    {
        // Only raises the event; stored tokens and discovered accounts are left as they are.
        WizardCancelled?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Option for existing account in dropdown
/// </summary>
public partial class ExistingAccountOption
{
    // Id, Name, Type, Balance: built from ExistingAccountOption.cs

    public string FormattedBalance => $"${Balance:N2}";
}
