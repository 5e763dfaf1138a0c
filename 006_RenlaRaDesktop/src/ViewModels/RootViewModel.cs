/*
 * Coordinates the desktop window's top-level state: the startup sequence, the switch between the
 * welcome screen and the workspace shell, interface zoom and density, and the update and license
 * banners. InitializeAsync may wait on a license-agreement gate, then loads settings, applies
 * theme, scale and density, and tries to auto-open a command-line file, the last local file or the
 * last server database before falling back to the welcome screen. File-service events and
 * callbacks from the welcome screen and the shell all lead to ShowWelcome or ShowAppShell. After
 * each successful open, a shared post-open sequence loads preferences and instance settings,
 * backfills transfer patterns, runs auto-backup and starts background services, whose invoice
 * events become UI notifications. A switching flag stops the file-service event handlers from
 * redoing work that a file switch already performs itself.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Banking.Commands.BackfillTransferPatterns;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Desktop.ViewModels.Welcome;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;
using RenlaRa.Desktop.Views.Dialogs;
using RenlaRa.Desktop.Views.Settings;
using Serilog;

namespace RenlaRa.Desktop.ViewModels;

public partial class RootViewModel : ViewModelBase
{
    /// <summary>
    /// Injected collaborators. The file management service is the single source for open and close
    /// state, and this class mirrors it through IsFileOpen and WindowTitle.
    /// </summary>
    private readonly IFileManagementService _fileManagementService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IDesktopSettingsService _desktopSettingsService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly Func<AppShellViewModel> _appShellFactory;
    private readonly Func<WelcomeViewModel> _welcomeFactory;
    private readonly IUpdateService _updateService;
    /// <summary>
    /// Optional. When it is null, CheckLicenseBanner keeps the banner hidden.
    /// </summary>
    private readonly ILicenseService? _licenseService;
    private readonly IAttachmentMigrationService _attachmentMigrationService;
    private readonly ILogger<RootViewModel> _logger;
    private readonly IInstanceSettingsService _instanceSettingsService;
    private readonly IDatabaseProviderFactory _providerFactory;
    /// <summary>
    /// Optional. When it is null, StartBackgroundServices resolves the service from the application
    /// container instead.
    /// </summary>
    private readonly IRecurringInvoiceGenerationService? _recurringInvoiceService;

    /// <summary>
    /// The screen the window shows. Only ShowWelcome and ShowAppShell assign it, so it holds either
    /// a WelcomeViewModel or an AppShellViewModel, and it is null until the first of them runs.
    /// </summary>
    [ObservableProperty]
    private ViewModelBase? _currentContent;

    /// <summary>
    /// Starts true so the loading screen shows from the first frame. Each path that finishes
    /// startup or a file switch sets it back to false.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    [ObservableProperty]
    private string _loadingStatus = "Initializing...";

    /// <summary>
    /// Global UI interface scale factor (0.5 to 2.0).
    /// Initialized from DesktopSettings in InitializeAsync.
    /// </summary>
    [ObservableProperty]
    private double _interfaceScaleFactor = 1.0;

    /// <summary>
    /// Zoom percentage for display in UI (50-200).
    /// </summary>
    public int ZoomPercentage => (int)(InterfaceScaleFactor * 100);

    /// <summary>
    /// Zoom bounds and steps, in whole percent. Buttons and keys move by 10, the scroll wheel moves
    /// by 5 per notch, and every result is clamped to 50–200.
    /// </summary>
    private const int MinScale = 50;
    private const int MaxScale = 200;
    private const int ScaleStep = 10;
    private const int ScrollScaleStep = 5;

    /// <summary>
    /// Writes the new percentage to the settings service so it persists, then updates the live
    /// factor. For example, 1.0 becomes 100 + 10 = 110, so the factor is 1.1, while 1.95 becomes
    /// min(205, 200) = 200, so the factor is 2.0.
    /// </summary>
    public void ZoomIn()
    {
        var newScale = Math.Min((int)(InterfaceScaleFactor * 100) + ScaleStep, MaxScale);
        _desktopSettingsService.InterfaceScale = newScale;
        InterfaceScaleFactor = newScale / 100.0;
    }

    /// <summary>
    /// Mirror of ZoomIn with a floor. For example, 0.55 becomes max(45, 50) = 50, so the factor is
    /// 0.5.
    /// </summary>
    public void ZoomOut()
    {
        var newScale = Math.Max((int)(InterfaceScaleFactor * 100) - ScaleStep, MinScale);
        _desktopSettingsService.InterfaceScale = newScale;
        InterfaceScaleFactor = newScale / 100.0;
    }

    /// <summary>
    /// direction is signed, for example +1 or -1 per wheel notch, and is multiplied by 5. Rounding
    /// before the arithmetic keeps a factor such as 1.05 at 105. Starting from 195, a direction of
    /// 2 gives 205, which is clamped to 200.
    /// </summary>
    public void ZoomByScroll(int direction)
    {
        var currentScale = (int)Math.Round(InterfaceScaleFactor * 100);
        var newScale = Math.Clamp(currentScale + (direction * ScrollScaleStep), MinScale, MaxScale);
        _desktopSettingsService.InterfaceScale = newScale;
        InterfaceScaleFactor = newScale / 100.0;
    }

    /// <summary>
    /// Restores 100 percent in both the persisted setting and the live factor.
    /// </summary>
    public void ZoomReset()
    {
        _desktopSettingsService.InterfaceScale = 100;
        InterfaceScaleFactor = 1.0;
    }

    /// <summary>
    /// State for the update banner. ShowUpdateNotification sets it, and the update commands below
    /// clear it.
    /// </summary>
    [ObservableProperty]
    private bool _isUpdateNotificationVisible;

    [ObservableProperty]
    private string? _updateVersion;

    /// <summary>
    /// -1 means that no download is in progress. IsDownloadingUpdate treats 0 and above as
    /// downloading.
    /// </summary>
    [ObservableProperty]
    private int _updateDownloadProgress = -1;

    [ObservableProperty]
    private bool _isUpdateReadyToInstall;

    /// <summary>
    /// True when a version is actively downloading.
    /// </summary>
    public bool IsDownloadingUpdate => UpdateDownloadProgress >= 0 && !IsUpdateReadyToInstall;

    /// <summary>
    /// Status text for the update notification.
    /// </summary>
    public string UpdateStatusText => IsUpdateReadyToInstall
        ? $"is ready to install."
        : "is downloading...";

    /// <summary>
    /// UpdateStatusText and IsDownloadingUpdate are computed, so they only refresh in the view if
    /// their change is raised here whenever a source property changes.
    /// </summary>
    partial void OnUpdateDownloadProgressChanged(int value)
    {
        OnPropertyChanged(nameof(UpdateStatusText));
        OnPropertyChanged(nameof(IsDownloadingUpdate));
    }

    /// <summary>
    /// Same as above for the ready flag. For example, progress 40 with ready false means
    /// downloading, and once ready becomes true IsDownloadingUpdate turns false and the text
    /// switches to "is ready to install."
    /// </summary>
    partial void OnIsUpdateReadyToInstallChanged(bool value)
    {
        OnPropertyChanged(nameof(UpdateStatusText));
        OnPropertyChanged(nameof(IsDownloadingUpdate));
    }

    /// <summary>
    /// Whether there's an open file.
    /// </summary>
    public bool IsFileOpen => _fileManagementService.IsFileOpen;

    /// <summary>
    /// Set by MainWindow so file dialogs can use IStorageProvider.
    /// </summary>
    public global::Avalonia.Controls.TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Window title with the current file name and an unsaved-changes marker.
    /// </summary>
    public string WindowTitle
    {
        get
        {
            if (_fileManagementService.IsFileOpen && _fileManagementService.CurrentFileName != null)
            {
                var changesIndicator = _fileManagementService.HasUnsavedChanges ? " *" : "";
                return $"ValsaLin - {_fileManagementService.CurrentFileName}{changesIndicator}";
            }
            return "ValsaLin";
        }
    }

    /// <summary>
    /// File path passed via command line for auto-opening on startup.
    /// </summary>
    public string? StartupFilePath { get; set; }

    /// <summary>
    /// When true (--e2e argument), skip auto-open/restore and always show welcome screen.
    /// Set by MainWindow before InitializeAsync.
    /// </summary>
    public bool IsE2ETestMode { get; set; }

    /// <summary>
    /// TCS for the EULA gate. When the EULA is not yet accepted, InitializeAsync waits here
    /// until ContinueAfterEula is called by the welcome screen.
    /// </summary>
    private TaskCompletionSource? _eulaGate;

    /// <summary>
    /// Makes ContinueAfterEula act only on its first call.
    /// </summary>
    private bool _hasResumedAfterEula;

    /// <summary>
    /// Banner state written by CheckLicenseBanner and cleared by DismissLicenseBanner.
    /// </summary>
    [ObservableProperty]
    private bool _showLicenseBanner;

    [ObservableProperty]
    private string _licenseBannerMessage = string.Empty;

    public RootViewModel(
        IFileManagementService fileManagementService,
        IAppSettingsService appSettingsService,
        IDesktopSettingsService desktopSettingsService,
        IServiceScopeFactory serviceScopeFactory,
        Func<AppShellViewModel> appShellFactory,
        Func<WelcomeViewModel> welcomeFactory,
        IUpdateService updateService,
        ILogger<RootViewModel> logger,
        IAttachmentMigrationService attachmentMigrationService,
        IInstanceSettingsService instanceSettingsService,
        IDatabaseProviderFactory providerFactory,
        ILicenseService? licenseService = null,
        IRecurringInvoiceGenerationService? recurringInvoiceService = null)
    {
        _fileManagementService = fileManagementService;
        _appSettingsService = appSettingsService;
        _desktopSettingsService = desktopSettingsService;
        _serviceScopeFactory = serviceScopeFactory;
        _appShellFactory = appShellFactory;
        _welcomeFactory = welcomeFactory;
        _updateService = updateService;
        _licenseService = licenseService;
        _attachmentMigrationService = attachmentMigrationService;
        _logger = logger;
        _instanceSettingsService = instanceSettingsService;
        _providerFactory = providerFactory;
        _recurringInvoiceService = recurringInvoiceService;

        // These subscriptions are what let opens, closes and edits made anywhere, including inside
        // the welcome screen or the shell, update this view model. OnSettingChanged keeps zoom and
        // density in step with changes made outside the zoom methods.
        _fileManagementService.FileOpened += OnFileOpened;
        _fileManagementService.FileClosed += OnFileClosed;
        _fileManagementService.HasUnsavedChangesChanged += OnHasUnsavedChangesChanged;
        _desktopSettingsService.SettingChanged += OnSettingChanged;
    }

    /// <summary>
    /// Only InterfaceScale and Density are handled here. Any other setting name is ignored.
    /// </summary>
    private void OnSettingChanged(object? sender, SettingChangedEventArgs e)
    {
        if (e.SettingName == nameof(IDesktopSettingsService.InterfaceScale))
        {
            InterfaceScaleFactor = _desktopSettingsService.InterfaceScale / 100.0;
        }
        else if (e.SettingName == nameof(IDesktopSettingsService.Density))
        {
            ApplyDensity(_desktopSettingsService.Density);
        }
    }

    /// <summary>
    /// Does nothing when the running application object is not this app's App type.
    /// </summary>
    private void ApplyDensity(UIDensity density)
    {
        if (global::Avalonia.Application.Current is App app)
        {
            app.SetDensity(density);
        }
    }

    /// <summary>
    /// Check if Shift is held down (Windows only).
    /// Returns true if Shift is currently pressed.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    /// <summary>
    /// Returns false on every non-Windows platform, so the Shift bypass of auto-open only works on
    /// Windows.
    /// </summary>
    private static bool IsShiftKeyHeld()
    {
        if (!OperatingSystem.IsWindows()) return false;
        const int VK_SHIFT = 0x10; // Shift virtual key code
        // GetAsyncKeyState sets the high bit (0x8000) while the key is down, so this reads the
        // live key state at the moment of the check.
        return (GetAsyncKeyState(VK_SHIFT) & 0x8000) != 0;
    }

    /// <summary>
    /// The order matters: EULA gate, then settings load, then theme, scale and density from those
    /// settings, and only then file opening. Applying the theme or scale before LoadAsync would use
    /// values that have not been loaded yet.
    /// </summary>
    public async Task InitializeAsync()
    {
        IsLoading = true;
        LoadingStatus = "Starting up...";

        // Startup stops here until ContinueAfterEula completes the gate. When the agreement was
        // already accepted, no gate is created.
        if (!_desktopSettingsService.HasAcceptedEula)
        {
            LoadingStatus = "Waiting for license agreement...";
            _eulaGate = new TaskCompletionSource();
            await _eulaGate.Task;
            // Continue with normal startup after EULA accepted
        }

        // Keeps the loading screen up for a fixed two seconds on every startup, before settings
        // load.
        await Task.Delay(2000);

        LoadingStatus = "Loading settings...";
        await Task.Yield();
        // Both settings loads run on a thread-pool thread so the loading screen keeps rendering.
        // The app settings finish loading before the desktop settings start.
        await Task.Run(async () =>
        {
            await _appSettingsService.LoadAsync();
            await _desktopSettingsService.LoadAsync();
        });

        await Task.Yield();
        LoadingStatus = "Applying theme...";
        await Task.Yield();
        // ApplySavedTheme, the scale factor and ApplyDensity all read the desktop settings that
        // were just loaded.
        ApplySavedTheme();
        InterfaceScaleFactor = _desktopSettingsService.InterfaceScale / 100.0;
        ApplyDensity(_desktopSettingsService.Density);

        await Task.Yield();
        // The last startup step. It always ends by showing either the shell or the welcome screen,
        // and it clears IsLoading.
        await OpenStartupFileAsync();
    }

    /// <summary>
    /// Called by the EULA dialog (WelcomeViewModel) after the user accepts.
    /// Releases the gate so InitializeAsync can continue with normal startup.
    /// </summary>
    public void ContinueAfterEula()
    {
        // The flag makes repeated calls harmless, and TrySetResult never throws if the gate is
        // already complete. When no gate exists because the agreement was accepted earlier, only
        // the flag is set.
        if (_hasResumedAfterEula) return;
        _hasResumedAfterEula = true;
        _eulaGate?.TrySetResult();
    }

    /// <summary>
    /// Tries, in order, the command-line path and then the last opened file or database, showing
    /// the shell on the first success. Any failure that is not a password problem is kept in
    /// startupFileError and shown on the welcome screen. A password problem falls through without
    /// an error so the welcome screen can prompt. A failed command-line open does not stop the
    /// last-file attempt.
    /// </summary>
    private async Task OpenStartupFileAsync()
    {
        string? startupFileError = null;

        try
        {
            _logger.LogInformation("[Startup] StartupFilePath: {StartupFilePath}", StartupFilePath);
            _logger.LogInformation("[Startup] StartupFilePath exists: {Exists}",
                string.IsNullOrEmpty(StartupFilePath) ? "N/A" : File.Exists(StartupFilePath).ToString());

            // Priority 1: Command-line file path
            if (!string.IsNullOrEmpty(StartupFilePath) && File.Exists(StartupFilePath))
            {
                // This branch runs only when a command-line path was given and exists on disk.
                LoadingStatus = "Opening file...";
                await Task.Yield();
                _logger.LogInformation("[Startup] Attempting to open startup file: {Path}", StartupFilePath);

                // On success this path shows the shell directly. At startup CurrentContent is not
                // the welcome screen, so OnFileOpened does not switch screens here.
                var openTask = _fileManagementService.OpenFileAsync(StartupFilePath);
                // Waits at most 10 seconds. WhenAny returns whichever task finishes first, so a
                // timeout leaves the open task unawaited rather than cancelled.
                var completed = await Task.WhenAny(openTask, Task.Delay(TimeSpan.FromSeconds(10)));
                if (completed != openTask)
                {
                    _logger.LogWarning("[Startup] File open timed out after {Seconds}s: {Path}", ScaleStep, StartupFilePath);
                    startupFileError = $"File open timed out after {ScaleStep} seconds";
                }
                else
                {
                    var result = await openTask;
                    _logger.LogInformation("[Startup] OpenFileAsync result - Success: {Success}, Error: {Error}",
                        result.Success, result.ErrorMessage ?? "none");

                    // The short pause lets "Ready!" show before the loading screen is hidden.
                    if (result.Success)
                    {
                        _logger.LogInformation("[Startup] Successfully opened startup file, showing AppShell");
                        LoadingStatus = "Ready!";
                        await Task.Delay(300);
                        IsLoading = false;
                        ShowAppShell();
                        return;
                    }
                    else if (result.IsAuthenticationError)
                    {
                        _logger.LogInformation("[Startup] Startup file is encrypted - falling through to welcome screen for password prompt");
                        // Fall through to welcome screen where user can enter password
                    }
                    else
                    {
                        _logger.LogWarning("[Startup] Failed to open startup file: {Error}", result.ErrorMessage);
                        // A later branch may overwrite this message, for example when the
                        // last-file attempt fails as well.
                        startupFileError = result.ErrorMessage;
                    }
                }
            }

            // E2E test mode: Always show welcome screen, never auto-open
            if (IsE2ETestMode)
            {
                // E2E mode skips only the last-file step. A command-line file has already been
                // tried above.
                _logger.LogInformation("[Startup] E2E test mode - showing welcome");
            }
            else
            {
                // Priority 2: Last file on startup (if enabled)
                var holdShift = IsShiftKeyHeld();
                _logger.LogInformation("[Startup] OpenLastFileOnStartup: {OpenLast}, LastOpenedFile: {LastFile}, Shift key held: {ShiftHeld}",
                    _appSettingsService.OpenLastFileOnStartup, _appSettingsService.LastOpenedFile, holdShift);

                // Holding Shift at launch skips all auto-open and goes to the welcome screen with
                // no error.
                if (holdShift)
                {
                    _logger.LogInformation("[Startup] Shift key held - bypassing auto-open, showing welcome screen");
                }
                else if (_appSettingsService.OpenLastFileOnStartup && !string.IsNullOrEmpty(_appSettingsService.LastOpenedFile))
                {
                    // A recent entry with a non-zero ProviderType whose path matches, compared
                    // case-insensitively, is treated as a server database and is opened through
                    // TryAutoOpenServerRecentAsync.
                    var lastFile = _appSettingsService.LastOpenedFile;

                    // If the last-opened target is a server database, try to re-open it directly.
                    var serverRecent = _appSettingsService.RecentFiles.FirstOrDefault(f =>
                        f.ProviderType != 0 &&
                        string.Equals(f.FilePath, lastFile, StringComparison.OrdinalIgnoreCase));
                    // A successful server open has already shown the shell. A false result falls
                    // through, and because serverRecent is not null, the local-file attempt below
                    // is skipped.
                    if (serverRecent != null && await TryAutoOpenServerRecentAsync(serverRecent))
                    {
                        return;
                    }

                    // Only local files are auto-opened from here on.
                    var fileExists = serverRecent == null && File.Exists(lastFile);

                    _logger.LogInformation("[Startup] Auto-open check - File: {Path}, Exists: {Exists}", lastFile, fileExists);

                    // Same timeout and result handling as the command-line branch, now applied to
                    // the last opened local file.
                    if (fileExists)
                    {
                        LoadingStatus = "Opening last file...";
                        await Task.Yield();
                        _logger.LogInformation("[Startup] Auto-opening last file: {Path}", lastFile);

                        var openTask = _fileManagementService.OpenFileAsync(lastFile);
                        var completed = await Task.WhenAny(openTask, Task.Delay(TimeSpan.FromSeconds(10)));
                        if (completed != openTask)
                        {
                            _logger.LogWarning("[Startup] Auto-open timed out after {Seconds}s: {Path}", ScaleStep, lastFile);
                            startupFileError = $"File open timed out after {ScaleStep} seconds";
                        }
                        else
                        {
                            var result = await openTask;
                            if (result.Success)
                            {
                                _logger.LogInformation("[Startup] Successfully auto-opened last file");
                                LoadingStatus = "Ready!";
                                await Task.Delay(300);
                                IsLoading = false;
                                ShowAppShell();
                                return;
                            }
                            else
                            {
                                // If file is encrypted, fall through to welcome screen where user can enter password
                                if (result.IsAuthenticationError)
                                {
                                    _logger.LogInformation("[Startup] Last file is encrypted - falling through to welcome screen for password prompt");
                                    // Do NOT set startupFileError — let welcome screen handle password prompt
                                }
                                else
                                {
                                    _logger.LogWarning("[Startup] Failed to auto-open last file: {Error}", result.ErrorMessage);
                                    startupFileError = result.ErrorMessage;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Also logged when a server entry's auto-open failed, because fileExists
                        // is false in that case too. No error is shown to the user on this path.
                        _logger.LogWarning("[Startup] Last opened file not found on disk: {Path}. Possible OneDrive dehydration.", lastFile);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any unexpected exception during either attempt becomes a welcome-screen error
            // instead of ending startup.
            _logger.LogError(ex, "[Startup] Unexpected error during file open — falling back to welcome screen");
            startupFileError = $"Failed to open file: {ex.Message}";
        }

        // Show welcome screen (first launch, or fallback)
        _logger.LogInformation("[Startup] Showing welcome screen");
        // Reached by every path that did not return after showing the shell. startupFileError is
        // still null when no attempt was made or when only a password was needed.
        LoadingStatus = "Ready!";
        await Task.Delay(300);
        IsLoading = false;
        ShowWelcome(startupFileError);
    }

    /// <summary>
    /// Re-open the last-opened server database and go straight to the regular app shell.
    /// If it needs a password, cannot be reached in time or fails to open, return false
    /// so the caller falls through to the welcome screen.
    /// </summary>
    private async Task<bool> TryAutoOpenServerRecentAsync(RecentFile recent)
    {
        try
        {
            // SQL Server and PostgreSQL with a stored login need a password. Windows
            // authentication and the other providers go ahead without one.
            var provider = (DatabaseProvider)recent.ProviderType;
            var usesStoredLogin = !recent.UseWindowsAuth
                && provider is DatabaseProvider.SqlServer or DatabaseProvider.PostgreSql;
            var password = _appSettingsService.DecryptCredential(recent.EncryptedPassword);
            // Connecting without the required password would only fail, so the method returns
            // false and the user enters it on the welcome screen.
            if (usesStoredLogin && string.IsNullOrEmpty(password))
            {
                _logger.LogInformation("[Startup] Server last-file needs a password; deferring to welcome screen");
                return false;
            }

            LoadingStatus = "Opening last database...";
            await Task.Yield();

            var username = _appSettingsService.DecryptCredential(recent.EncryptedUsername);
            // The server field is filled only for SQL Server. The host field is filled only for
            // PostgreSQL, falling back to ServerName when no host was stored. A missing port
            // becomes 5432 whatever the provider.
            var info = new DatabaseConnectionInfo
            {
                Provider = provider,
                Server = provider == DatabaseProvider.SqlServer ? recent.ServerName : null,
                Host = provider == DatabaseProvider.PostgreSql
                    ? (recent.Host ?? recent.ServerName)
                    : null,
                Port = recent.Port ?? 5432,
                DatabaseName = recent.DatabaseName,
                UseWindowsAuth = recent.UseWindowsAuth,
                Username = username,
                Password = password,
                DisplayName = recent.DisplayName
            };

            // Give up after the timeout instead of blocking startup.
            var openTask = _fileManagementService.ConnectToDatabaseAsync(info, savePassword: !string.IsNullOrEmpty(password));
            // The same 10-second limit as the file opens, so an unreachable server cannot hold up
            // startup indefinitely.
            var completed = await Task.WhenAny(openTask, Task.Delay(TimeSpan.FromSeconds(ScaleStep)));
            if (completed != openTask)
            {
                _logger.LogWarning("[Startup] Server auto-open timed out");
                return false;
            }

            var result = await openTask;
            if (!result.Success)
            {
                _logger.LogWarning("[Startup] Server auto-open failed: {Error}", result.ErrorMessage);
                return false;
            }

            // Unlike the local-file startup branches, this path runs the post-open sequence itself
            // before showing the shell.
            await OnDatabaseOpenedAsync();

            LoadingStatus = "Ready!";
            await Task.Delay(300);
            IsLoading = false;
            ShowAppShell();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[Startup] Server auto-open error");
            return false;
        }
    }

    /// <summary>
    /// Builds a new welcome view model on every call and drops the previous one. Everything up to
    /// the first await runs synchronously, so _welcomeViewModel and CurrentContent are already set
    /// when a caller such as NewFileAsync continues.
    /// </summary>
    private async void ShowWelcome(string? errorMessage = null)
    {
        _welcomeViewModel = _welcomeFactory();
        _welcomeViewModel.TopLevel = TopLevel;
        _welcomeViewModel.OnFileOpened = OnFileOpenedFromWelcome;
        // The title is raised here because the file may have just closed, which changes the title
        // back to the base name.
        CurrentContent = _welcomeViewModel;
        OnPropertyChanged(nameof(WindowTitle));

        // Fire-and-forget async data loading so UI doesn't block
        await _welcomeViewModel.InitializeAsync();

        // If there was an error, show it in the UI
        if (!string.IsNullOrEmpty(errorMessage))
        {
            // The error is shown only after the welcome data has loaded, so it appears on the
            // fully initialised screen.
            _welcomeViewModel.ShowFileOpenError(errorMessage);
        }
    }

    /// <summary>
    /// Creates a new shell on every call and hooks its two events to this view model.
    /// </summary>
    private void ShowAppShell(bool triggerSetupWizard = false)
    {
        _appShellViewModel = _appShellFactory();

        // Wire up events
        _appShellViewModel.OpenRecentFileRequested += OnOpenRecentFileRequested;
        // Both handlers lead back into this class: a recent-file request starts a file switch, and
        // a migration result shows a new shell.
        _appShellViewModel.MigratedDatabaseOpened += OnMigratedDatabaseOpened;

        // Show guided wizard for new files if enabled
        if (triggerSetupWizard)
        {
            // Set before the shell becomes CurrentContent, so the flag is already in place when
            // the view binds to it.
            _appShellViewModel.ShouldShowSetupWizard = true;
        }

        CurrentContent = _appShellViewModel;
        OnPropertyChanged(nameof(WindowTitle));

        // Show the Setup Wizard automatically for new files
        if (triggerSetupWizard)
        {
            // Not awaited, so the wizard runs independently of this method, which returns straight
            // away.
            _ = _appShellViewModel.ShowSetupWizardAsync();
        }
    }

    /// <summary>
    /// True for the duration of OnOpenRecentFileRequested. While it is set, OnFileOpened does
    /// nothing and OnFileClosed only clears its references, because this method handles the screen
    /// change and the post-open work itself.
    /// </summary>
    private bool _isSwitchingFiles;

    /// <summary>
    /// File switch from within the workspace: close, open, prompt for a password if needed, run the
    /// post-open sequence, then show a new shell. Any failure, or a cancelled password prompt,
    /// leads to the welcome screen. The finally block always clears the flag and the loading state,
    /// whatever happens.
    /// </summary>
    private async void OnOpenRecentFileRequested(string filePath)
    {
        // Set flag only just before our own CloseFileAsync/OpenFileAsync calls
        _isSwitchingFiles = true;

        IsLoading = true;
        LoadingStatus = "Switching file...";
        await Task.Yield();

        try
        {
            // Close current file first
            await _fileManagementService.CloseFileAsync();

            LoadingStatus = "Opening file...";
            await Task.Yield();

            // Look up the recent entry to know whether the file is password-protected
            var recentFile = _appSettingsService.RecentFiles
                .FirstOrDefault(f => string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            // The recent entry is looked up first so its password flag and hint are available if
            // this open fails.
            var result = await _fileManagementService.OpenFileAsync(filePath);

            // If file has a password (stored in recents), prompt for it
            if (!result.Success && (result.IsAuthenticationError || recentFile?.IsPasswordProtected == true))
            {
                // The loading overlay is hidden so that the password dialog can be seen and used.
                IsLoading = false;
                await Task.Yield();

                if (await PromptAndOpenEncryptedFileAsync(filePath, recentFile?.PasswordHint))
                {
                    // The dialog reports only success or cancel, so a successful result is
                    // constructed here and the rest of the method continues as if the open had
                    // succeeded.
                    result = FileOperationResult.Succeeded();
                    IsLoading = true;
                    LoadingStatus = "Opening file...";
                    await Task.Yield();
                }
                else
                {
                    // Password dialog cancelled - show welcome screen
                    ShowWelcome();
                    return;
                }
            }

            if (result.Success)
            {
                // Needed here because OnFileOpened returns early while _isSwitchingFiles is set.
                await OnDatabaseOpenedAsync();

                LoadingStatus = "Ready!";
                await Task.Delay(400);
                ShowAppShell();
            }
            else
            {
                _logger.LogWarning("[FileSwitch] Failed to open file: {Error}", result.ErrorMessage);
                // Show welcome screen with error
                ShowWelcome(result.ErrorMessage ?? "Failed to open file");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[FileSwitch] File switch failed");
            ShowWelcome($"Failed to open file: {ex.Message}");
        }
        finally
        {
            // Runs on every exit, including the early return after a cancelled prompt. IsFileOpen
            // and the title are refreshed because the file state changed during the switch.
            _isSwitchingFiles = false;
            IsLoading = false;
            OnPropertyChanged(nameof(IsFileOpen));
            OnPropertyChanged(nameof(WindowTitle));
        }
    }

    /// <summary>
    /// Returns false without showing anything when the main window is unavailable. The dialog is
    /// given the file path and is expected to open the file itself on success.
    /// </summary>
    private async Task<bool> PromptAndOpenEncryptedFileAsync(string filePath, string? passwordHint)
    {
        var mainWindow = App.MainWindow;
        if (mainWindow == null)
            return false;

        var vm = App.GetRequiredService<DatabasePasswordDialogViewModel>();
        vm.FileName = Path.GetFileName(filePath);
        vm.PasswordHint = passwordHint;
        vm.FilePath = filePath;

        var dialog = new DatabasePasswordDialog { DataContext = vm };
        await dialog.ShowDialog(mainWindow);

        // DialogResult is nullable, and only an explicit true counts as success. Null or false
        // mean the dialog was cancelled.
        return vm.DialogResult == true;
    }

    /// <summary>
    /// Called after migration completes and the migrated database is opened.
    /// </summary>
    private void OnMigratedDatabaseOpened()
    {
        // Shows a fresh shell for the migrated database. This path does not run
        // OnDatabaseOpenedAsync.
        ShowAppShell();
        OnPropertyChanged(nameof(IsFileOpen));
        OnPropertyChanged(nameof(WindowTitle));
    }

    /// <summary>
    /// Callback the welcome screen calls after it opens or creates a file. It shows the shell,
    /// triggering the setup wizard only for a newly created file when that setting is on.
    /// </summary>
    private async void OnFileOpenedFromWelcome(string filePath)
    {
        // Guard: if the user was in an active workspace, skip welcome initialization
        if (CurrentContent is AppShellViewModel)
            return;

        await OnDatabaseOpenedAsync();

        // The same open also raised FileOpened, and OnFileOpened shows the shell when it finds the
        // welcome screen current. Whichever of the two finishes its awaits first shows the shell;
        // the other must not build a second shell (and a second setup wizard).
        if (CurrentContent is AppShellViewModel)
            return;

        // IsNewlyCreated and the setting must both be true. An existing file never starts the
        // wizard.
        var triggerWizard = _fileManagementService.IsNewlyCreated && _desktopSettingsService.ShowSetupWizardOnFileCreation;
        ShowAppShell(triggerWizard);
    }

    /// <summary>
    /// Handler for every FileOpened event except those raised during a recent-file switch. It runs
    /// the post-open steps and switches to the shell only when the welcome screen is showing.
    /// </summary>
    private async void OnFileOpened(object? sender, FileOpenedEventArgs e)
    {
        // Skip if we're initiating the switch ourselves (we already called ShowAppShell)
        if (_isSwitchingFiles)
            return;

        // These awaits give OnFileOpenedFromWelcome a chance to show the shell first, which is why
        // the screen check below happens only after them.
        await LoadUserPreferencesAsync();
        await LoadInstanceSettingsOnConnectAsync();

        await BackfillTransferPatternsAsync();

        // Perform auto-backup on file open
        await PerformAutoBackupAsync();

        // Switch to workspace view only when currently on the welcome screen
        // Do NOT switch when from recent menu (user is in workspace context)
        if (CurrentContent is WelcomeViewModel)
        {
            // When the workspace is already showing, no new shell is built. The open still gets
            // its post-open steps.
            var triggerWizard = _fileManagementService.IsNewlyCreated && _desktopSettingsService.ShowSetupWizardOnFileCreation;
            ShowAppShell(triggerWizard);
        }

        // Fire-and-forget migration (don't block opening)
        _ = Task.Run(async () =>
        {
            // Runs on a thread-pool task that nobody awaits, so its failures do not reach this
            // handler and opening is not delayed.
            await _attachmentMigrationService.MigrateIfNeededAsync(e.FilePath);
            await _attachmentMigrationService.MigrateStatementsIfNeededAsync();
        });

        // Start background services
        StartBackgroundServices();

        OnPropertyChanged(nameof(IsFileOpen));
        OnPropertyChanged(nameof(WindowTitle));
    }

    /// <summary>
    /// Common async flow when a database is opened (both file-based and database).
    /// </summary>
    private async Task OnDatabaseOpenedAsync()
    {
        // The shared post-open order: user preferences, then server instance settings (which may
        // show a passphrase dialog), then the transfer-pattern backfill, then auto-backup, then
        // background services. Each step catches and logs its own exceptions, so one failure does
        // not stop the steps after it.
        await LoadUserPreferencesAsync();
        await LoadInstanceSettingsOnConnectAsync();
        await BackfillTransferPatternsAsync();
        await PerformAutoBackupAsync();
        StartBackgroundServices();
    }

    /// <summary>
    /// A new DI scope per call. The preferences service is disposed with the scope once the load
    /// finishes.
    /// </summary>
    private async Task LoadUserPreferencesAsync()
    {
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<IUserPreferencesService>();
            await service.LoadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load user preferences");
        }
    }

    /// <summary>
    /// Sends the backfill command through MediatR inside its own scope. A failure is logged as a
    /// warning and opening carries on.
    /// </summary>
    private async Task BackfillTransferPatternsAsync()
    {
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var sender = scope.ServiceProvider.GetRequiredService<IMediator>();
            await sender.Send(new BackfillTransferPatternsCommand());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to backfill transfer patterns");
        }
    }

    /// <summary>
    /// Two independent try blocks, so a failure starting the property valuation refresh does not
    /// stop invoice generation from starting.
    /// </summary>
    private void StartBackgroundServices()
    {
        try
        {
            var startupService = App.GetRequiredService<PropertyValuationStartupService>();
            startupService.StartBackgroundRefresh();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start property valuation auto-refresh");
        }

        try
        {
            // Prefer the injected service, fall back to the service locator.
            var service = _recurringInvoiceService ?? App.GetRequiredService<IRecurringInvoiceGenerationService>();

            // Handlers are detached from the previously subscribed instance before being attached
            // again, so repeated opens, even on the same instance, leave exactly one pair of
            // handlers. After three opens, one notification is still shown per event.
            if (_subscribedRecurringInvoiceService != null)
            {
                _subscribedRecurringInvoiceService.InvoicesGenerated -= OnRecurringInvoicesGenerated;
                _subscribedRecurringInvoiceService.InvoicesDelivered -= OnRecurringInvoicesDelivered;
            }

            service.InvoicesGenerated += OnRecurringInvoicesGenerated;
            service.InvoicesDelivered += OnRecurringInvoicesDelivered;
            _subscribedRecurringInvoiceService = service;

            // Start is called after every open. Only the previous subscription is reset here.
            service.Start();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start recurring invoice generation service");
        }
    }

    /// <summary>
    /// Can be raised off the UI thread, so cache work happens here and all UI work is posted to the
    /// dispatcher.
    /// </summary>
    private void OnRecurringInvoicesGenerated(object? sender, InvoicesGeneratedEventArgs e)
    {
        // Nothing created and no errors means no cache refresh and no notification.
        if (e.Count <= 0 && e.Errors.Count == 0)
        {
            return;
        }

        if (e.Count > 0)
        {
            // Caches are cleared only when invoices were actually created. Errors alone leave them
            // intact.
            InvalidateInvoiceCaches("RecurringInvoicesGenerated");
        }

        // Notification calls are marshalled to the UI thread. A failure inside is logged rather
        // than thrown.
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var notifications = App.GetRequiredService<INotificationService>();

                if (e.Count > 0)
                {
                    // For example, a count of 1 gives "1 invoice created" and a count of 3 gives
                    // "3 invoices created". Shown for 8 seconds.
                    var title = e.Count == 1 ? "1 invoice created" : $"{e.Count} invoices created";
                    notifications.ShowSuccess(title, "Invoices Generated", TimeSpan.FromSeconds(8));
                }

                if (e.Errors.Count > 0)
                {
                    // One error shows its own text. With 4 errors the text is "4 schedules failed.
                    // First: <first error>". Every error is still logged separately.
                    var message = e.Errors.Count == 1
                        ? e.Errors[0]
                        : $"{e.Errors.Count} schedules failed. First: {e.Errors[0]}";
                    notifications.ShowWarning(message, "Recurring Invoice Problems", TimeSpan.FromSeconds(12));
                    foreach (var error in e.Errors)
                    {
                        _logger.LogWarning("Recurring invoice generation error: {Error}", error);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to show recurring invoice generation notification");
            }
        });
    }

    /// <summary>
    /// Surfaces the background scheduled-invoice sender's results: what was sent,
    /// what is awaiting confirmation, and what failed and why.
    /// </summary>
    private void OnRecurringInvoicesDelivered(object? sender, InvoicesDeliveredEventArgs e)
    {
        // Returns only when every counter is zero or less. Errors on their own, with all counters
        // at zero, show nothing.
        if (e.Sent <= 0 && e.Failed <= 0 && e.AwaitingConfirmation <= 0)
        {
            return;
        }

        // Sent invoices change stored invoice state, so the caches are cleared. Failures and
        // invoices awaiting confirmation leave them as they are.
        if (e.Sent > 0)
        {
            InvalidateInvoiceCaches("ScheduledInvoicesDelivered");
        }

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var notifications = App.GetRequiredService<INotificationService>();

                if (e.Sent > 0)
                {
                    // The success, awaiting-confirmation and failure notices are independent, so a
                    // single event can show all three. Their display times are 8, 12 and 15
                    // seconds.
                    var title = e.Sent == 1 ? "1 invoice emailed" : $"{e.Sent} invoices emailed";
                    notifications.ShowSuccess(title, "Invoices Sent", TimeSpan.FromSeconds(8));
                }

                if (e.AwaitingConfirmation > 0)
                {
                    var message = e.AwaitingConfirmation == 1
                        ? "1 invoice is ready to send and needs your confirmation"
                        : $"{e.AwaitingConfirmation} invoices are ready to send and need your confirmation";
                    notifications.ShowWarning(message, "Ready to Send", TimeSpan.FromSeconds(12));
                }

                if (e.Failed > 0)
                {
                    // The first error carries the why; the rest are in the log.
                    var detail = e.Errors.Count > 0 ? e.Errors[0] : "See the log for details.";
                    // For example, Failed = 2 with errors present gives "2 invoice email(s)
                    // failed. <first error>". With no error strings, the text points to the log.
                    notifications.ShowError(
                        $"{e.Failed} invoice email(s) failed. {detail}",
                        "Delivery Failed",
                        TimeSpan.FromSeconds(15));
                    foreach (var error in e.Errors)
                    {
                        _logger.LogWarning("Invoice delivery error: {Error}", error);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to show invoice delivery notification");
            }
        });
    }

    /// <summary>
    /// Clears all caches through the service, labelled with its source. A failure is logged and
    /// does not interrupt the notification.
    /// </summary>
    private void InvalidateInvoiceCaches(string source)
    {
        try
        {
            var cacheInvalidation = App.GetService<ICacheInvalidationService>();
            // GetService may return null, in which case nothing is cleared.
            cacheInvalidation?.InvalidateAll(source);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to invalidate caches after {Source}", source);
        }
    }

    /// <summary>
    /// The instance that currently carries this view model's invoice handlers.
    /// StartBackgroundServices sets it, and OnFileClosed detaches the handlers and clears it.
    /// </summary>
    private IRecurringInvoiceGenerationService? _subscribedRecurringInvoiceService;

    /// <summary>
    /// For server databases, checks whether the per-instance passphrase needs unlocking and
    /// loads instance settings from the connected database. File databases are skipped.
    /// </summary>
    private async Task LoadInstanceSettingsOnConnectAsync()
    {
        // SQLite databases skip this entirely. For any other provider, a locked instance with a
        // stored passphrase is unlocked from the cache when possible, otherwise by prompting, and
        // instance settings then load whether or not the prompt unlocked anything.
        try
        {
            // For server connections, load instance settings from the connected database
            if (_providerFactory.ActiveProvider != DatabaseProvider.Sqlite)
            {
                var isUnlocked = _instanceSettingsService.IsUnlocked;

                // Check if the connected server instance has a passphrase on file
                if (!isUnlocked)
                {
                    var hasPassphrase = await _instanceSettingsService.HasPassphraseAsync();
                    if (hasPassphrase)
                    {
                        // A false result means the cached unlock could not be used, so the user is
                        // asked for the passphrase.
                        var cacheReused = await _instanceSettingsService.TryUnlockFromCacheAsync();
                        if (!cacheReused)
                        {
                            // Cache missing or passphrase changed — prompt the user
                            await PromptInstanceUnlockAsync();
                        }
                    }
                }

                // Load instance settings from the connected database
                await _desktopSettingsService.LoadInstanceSettingsAsync();
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to load instance settings on connect");
        }
    }

    /// <summary>
    /// Shows the unlock dialog modally and ignores its result. It does nothing when no main window
    /// exists, and it logs, rather than throws, any failure.
    /// </summary>
    private async Task PromptInstanceUnlockAsync()
    {
        try
        {
            var mainWindow = App.MainWindow;
            if (mainWindow == null) return;

            var dialogVm = App.GetRequiredService<PassphraseUnlockDialogViewModel>();
            // Marks this as an unlock of an existing passphrase, not a first-time setup.
            dialogVm.IsFirstTimeSetup = false;

            var dialog = new PassphraseUnlockDialog { DataContext = dialogVm };
            await dialog.ShowDialog<bool?>(mainWindow);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Passphrase unlock prompt failed");
        }
    }

    /// <summary>
    /// Returns at once when auto-backup is off. Otherwise it asks the backup service whether a
    /// backup is due for the configured frequency, and any exception is swallowed without being
    /// logged.
    /// </summary>
    private async Task PerformAutoBackupAsync()
    {
        try
        {
            if (!_desktopSettingsService.AutoBackupEnabled)
                return;

            using var scope = _serviceScopeFactory.CreateScope();
            var backupService = scope.ServiceProvider.GetRequiredService<IBackupService>();

            // An empty configured folder falls back to the backup service's default location.
            var backupFolder = string.IsNullOrEmpty(_desktopSettingsService.BackupFolder)
                ? backupService.GetDefaultBackupFolder()
                : _desktopSettingsService.BackupFolder;

            var performed = await backupService.PerformAutoBackupIfNeededAsync(
                backupFolder, _desktopSettingsService.BackupFrequency);

            // Old backups are trimmed to the retention count only after a new backup was actually
            // written.
            if (performed)
            {
                await backupService.CleanupOldBackupsAsync(backupFolder, _desktopSettingsService.BackupRetentionCount);
            }
        }
        catch (Exception)
        {
            // Auto-backup failures should not block the user
        }
    }

    /// <summary>
    /// Always detaches the invoice handlers and drops both screen references, even during a file
    /// switch. Only outside a switch does it also show the welcome screen.
    /// </summary>
    private void OnFileClosed(object? sender, EventArgs e)
    {
        if (_subscribedRecurringInvoiceService != null)
        {
            _subscribedRecurringInvoiceService.InvoicesGenerated -= OnRecurringInvoicesGenerated;
            _subscribedRecurringInvoiceService.InvoicesDelivered -= OnRecurringInvoicesDelivered;
            _subscribedRecurringInvoiceService = null;
        }

        _appShellViewModel = null;
        _welcomeViewModel = null;

        // During a recent-file switch, OnOpenRecentFileRequested decides which screen comes next.
        if (_isSwitchingFiles)
            return;

        ShowWelcome();
        OnPropertyChanged(nameof(IsFileOpen));
        OnPropertyChanged(nameof(WindowTitle));
    }

    /// <summary>
    /// Refreshes only the title, so the " *" marker appears and disappears as edits are made and
    /// saved.
    /// </summary>
    private void OnHasUnsavedChangesChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(WindowTitle));
    }

    /// <summary>
    /// References to the current screens. Each show method replaces them, and OnFileClosed clears
    /// both.
    /// </summary>
    private WelcomeViewModel? _welcomeViewModel;
    private AppShellViewModel? _appShellViewModel;

    /// <summary>
    /// Maps the saved theme to an Avalonia theme variant. Black, Sunset and Evening use variants
    /// defined on App. A value without a case leaves the current theme in place.
    /// </summary>
    private void ApplySavedTheme()
    {
        if (global::Avalonia.Application.Current is App app)
        {
            switch (_desktopSettingsService.Theme)
            {
                case AppTheme.Light:
                    app.SetTheme(ThemeVariant.Light);
                    break;
                case AppTheme.Dark:
                    app.SetTheme(ThemeVariant.Dark);
                    break;
                case AppTheme.Black:
                    app.SetTheme(App.BlackTheme);
                    break;
                case AppTheme.Sunset:
                    app.SetTheme(App.SunsetTheme);
                    break;
                case AppTheme.Evening:
                    app.SetTheme(App.EveningTheme);
                    break;
                // ThemeVariant.Default lets Avalonia follow the platform's light or dark setting.
                case AppTheme.System:
                    app.SetTheme(ThemeVariant.Default);
                    break;
            }
        }
    }

    /// <summary>
    /// Closes the workspace, shows the welcome screen and reuses its create-file flow, so new-file
    /// logic lives only in the welcome screen.
    /// </summary>
    [RelayCommand]
    private async Task NewFileAsync()
    {
        // Close current workspace
        await _fileManagementService.CloseFileAsync();
        // _welcomeViewModel is set synchronously inside ShowWelcome, so it is already available on
        // the next line.
        ShowWelcome();
        // Trigger New File dialog by delegating to welcome screen
        _welcomeViewModel?.CreateNewFileCommand.Execute(null);
    }

    [RelayCommand]
    private async Task OpenFileAsync()
    {
        await _fileManagementService.CloseFileAsync();
        ShowWelcome();
        if (_welcomeViewModel != null)
        {
            // Awaited, unlike the new-file command, so this command completes only after the open
            // flow on the welcome screen finishes.
            await _welcomeViewModel.OpenExistingFileCommand.ExecuteAsync(null);
        }
    }

    [RelayCommand]
    private async Task CloseFileAsync()
    {
        // No welcome-screen switch happens here. OnFileClosed handles that when the service raises
        // FileClosed.
        var result = await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: true);
        // When the first close only asks for confirmation, the user is prompted, and the second
        // call closes without prompting only if the user agrees to discard the changes.
        if (result.ConfirmRequired && await ShowConfirmationAsync(
            "Unsaved Changes", "The open file has unsaved changes. Close it anyway?", "Close Without Saving"))
        {
            // Force close after prompt is shown
            await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: false);
        }
    }

    /// <summary>
    /// Shows the update notification. Called after an update has been downloaded.
    /// </summary>
    public void ShowUpdateNotification(string version)
    {
        // Whether the banner offers install or shows progress depends on the update service's
        // IsDownloaded flag at the moment of this call.
        UpdateVersion = version;
        IsUpdateReadyToInstall = _updateService.IsDownloaded;
        IsUpdateNotificationVisible = true;
    }

    [RelayCommand]
    private void RestartToUpdate()
    {
        try
        {
            // The update service handles the install and restart. If it throws, the error is
            // logged and the app keeps running on the current version.
            _updateService.ApplyUpdateAndRestart();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply update and restart");
            // The app will continue running normally if the update fails
        }
    }

    [RelayCommand]
    private void DismissUpdate()
    {
        IsUpdateNotificationVisible = false;
    }

    [RelayCommand]
    private void SkipUpdate()
    {
        // Mark this version as skipped so it won't show again
        if (!string.IsNullOrEmpty(UpdateVersion))
        {
            // Persists the version so it is recorded as skipped. An empty version just hides the
            // banner.
            _desktopSettingsService.SkippedVersion = UpdateVersion;
        }
        IsUpdateNotificationVisible = false;
    }

    /// <summary>
    /// Recomputes the banner from the current license status each time it is called. Any status
    /// other than those handled here hides the banner and clears the message.
    /// </summary>
    public void CheckLicenseBanner()
    {
        // Without a license service there is nothing to report, so the banner stays hidden.
        if (_licenseService == null)
        {
            ShowLicenseBanner = false;
            return;
        }

        try
        {
            var details = _licenseService.GetStatusDetails();
            switch (details.Status)
            {
                case LicenseStatus.GracePeriod:
                    ShowLicenseBanner = true;
                    // The message includes the remaining grace days only when the service supplies
                    // them.
                    LicenseBannerMessage = details.GracePeriodDaysRemaining.HasValue
                        ? $"Your license has expired. Grace period: {details.GracePeriodDaysRemaining} days remaining. Renew to avoid losing features."
                        : "Your license has expired. You are in the grace period. Renew to avoid losing features.";
                    break;
                case LicenseStatus.Expired:
                    ShowLicenseBanner = true;
                    LicenseBannerMessage = "Your license has expired. Some features have been disabled. Renew to restore full access.";
                    break;
                case LicenseStatus.Trial:
                    // A trial shows the banner only in its last three days. For example, 3 gives
                    // "3 days", 1 gives "1 day" and 0 gives "0 days". More days hide the banner.
                    if (details.DaysRemaining.HasValue && details.DaysRemaining.Value <= 3)
                    {
                        ShowLicenseBanner = true;
                        LicenseBannerMessage = $"Your trial expires in {details.DaysRemaining} day{(details.DaysRemaining.Value == 1 ? "" : "s")}. Purchase a license to keep all features.";
                    }
                    else
                    {
                        ShowLicenseBanner = false;
                        LicenseBannerMessage = string.Empty;
                    }
                    break;
                default:
                    ShowLicenseBanner = false;
                    LicenseBannerMessage = string.Empty;
                    break;
            }
        }
        catch (Exception ex)
        {
            // On failure the banner is hidden but LicenseBannerMessage keeps its previous text.
            _logger.LogWarning(ex, "Failed to check license status for banner");
            ShowLicenseBanner = false;
        }
    }

    [RelayCommand]
    private void RenewLicense()
    {
        try
        {
            // Shell execute opens the renewal page in the system's default browser. A failure is
            // logged and nothing else happens.
            Process.Start(new ProcessStartInfo("https://vendor-site.example/pricing")
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to open license renewal page");
        }
    }

    [RelayCommand]
    private void DismissLicenseBanner()
    {
        // Hides the banner only until the next CheckLicenseBanner call, which can show it again.
        ShowLicenseBanner = false;
    }
}
