/*
 * Drives the start screen shown when no database is open. It lists recently opened databases taken
 * from the app settings service and offers commands to create, open, restore, sample, migrate or
 * connect to a database. Successful paths end by invoking OnFileOpened with a file path or
 * connection identifier, which is how the host learns a database is now open. The recent list is
 * rebuilt from settings on InitializeAsync, after a remove or clear, and whenever the settings
 * service raises SettingsChanged. IsLoading is raised around long operations, and failures surface
 * through SetError after a ClearError at the start.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.ViewModels.Migration;
using RenlaRa.Desktop.Views.Dialogs;
using RenlaRa.Desktop.Views.Migration;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Welcome;

/// <summary>
/// View model for the welcome view shown when no file is open
/// </summary>
public partial class WelcomeViewModel : ViewModelBase
{
    private readonly IAppSettingsService _appSettingsService;
    private readonly IFileManagementService _fileManagementService;
    /// <summary>
    /// The nullable services are optional; each command that needs one checks it first and then
    /// either reports an error or returns quietly.
    /// </summary>
    private readonly IBackupService? _backupService;
    private readonly IDesktopSettingsService? _desktopSettingsService;
    private readonly IBankSyncService? _bankSyncService;
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    private readonly IScopedMediator? _scopedMediator;
    private readonly ISampleDatabaseService? _sampleDatabaseService;
    private readonly IDatabasePasswordProvider _passwordProvider;
    /// <summary>
    /// Never null after construction, because the constructor substitutes a null-object prompt
    /// service when none is injected.
    /// </summary>
    private readonly IServerCredentialPromptService _credentialPrompt;

    /// <summary>
    /// Mirrors the settings flag. Because the generated setter runs OnOpenLastFileOnStartupChanged
    /// only when the value actually changes, the flag is written back and saved only on a real
    /// toggle.
    /// </summary>
    [ObservableProperty]
    private bool _openLastFileOnStartup;

    /// <summary>
    /// The generated setter also raises PropertyChanged for ShowWizard, which only mirrors this
    /// value, so bindings on either name update together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowWizard))]
    private bool _isNewFileWizardOpen;

    /// <summary>
    /// Holds the wizard only while it is open; OnWizardComplete and OnWizardCancel reset it to
    /// null.
    /// </summary>
    [ObservableProperty]
    private NewFileWizardViewModel? _newFileWizardViewModel;

    // Expose recent files from settings service
    public ObservableCollection<RecentFileViewModel> RecentFiles { get; } = [];

    /// <summary>
    /// Both flags are computed, so changes to RecentFiles do not notify them automatically;
    /// LoadRecentFiles raises their change notifications after every rebuild.
    /// </summary>
    public bool HasRecentFiles => RecentFiles.Count > 0;
    public bool ShowNoRecentFilesMessage => RecentFiles.Count == 0;
    public bool ShowWizard => IsNewFileWizardOpen;
    
    /// <summary>
    /// The TopLevel is needed for file dialogs
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Event raised when a file is successfully opened
    /// </summary>
    public Action<string>? OnFileOpened { get; set; }

    /// <summary>
    /// Only the settings, file-management and password services are required; every other
    /// dependency defaults to null and disables the feature that needs it.
    /// </summary>
    public WelcomeViewModel(
        IAppSettingsService appSettingsService,
        IFileManagementService fileManagementService,
        IDatabasePasswordProvider passwordProvider,
        IBackupService? backupService = null,
        IDesktopSettingsService? desktopSettingsService = null,
        IBankSyncService? bankSyncService = null,
        IBankConnectionFactory? bankConnectionFactory = null,
        IScopedMediator? scopedMediator = null,
        ISampleDatabaseService? sampleDatabaseService = null,
        IServerCredentialPromptService? credentialPrompt = null)
    {
        _appSettingsService = appSettingsService;
        _fileManagementService = fileManagementService;
        _backupService = backupService;
        _desktopSettingsService = desktopSettingsService;
        _bankSyncService = bankSyncService;
        _bankConnectionFactory = bankConnectionFactory;
        _scopedMediator = scopedMediator;
        _sampleDatabaseService = sampleDatabaseService;
        _passwordProvider = passwordProvider;
        // A missing prompt service is replaced with the null-object version so the later
        // PromptAsync calls never need a null check.
        _credentialPrompt = credentialPrompt ?? new NullServerCredentialPromptService();

        // Subscribe to settings changes
        _appSettingsService.SettingsChanged += OnAppSettingsChanged;
    }

    /// <summary>
    /// Design-time constructor with sample data
    /// </summary>
    public WelcomeViewModel() : this(
        new AppSettingsService(Microsoft.Extensions.Logging.Abstractions.NullLogger<AppSettingsService>.Instance),
        new DesignTimeFileManagementService(),
        new DatabasePasswordProvider())
    {
        // Add sample recent files for design-time preview
        RecentFiles.Add(new RecentFileViewModel
        {
            FileName = "My Finances",
            FilePath = @"C:\Users\Sam\Documents\RenlaRa\My Finances.oledger",
            LastOpenedText = "Today 10:30 AM",
            Currency = "USD"
        });
        // The design-time entries set no OnOpen or OnRemove callbacks, so their row buttons do
        // nothing in the previewer.
        RecentFiles.Add(new RecentFileViewModel
        {
            FileName = "Consulting Business",
            FilePath = @"C:\Users\Sam\Documents\RenlaRa\Consulting Business.oledger",
            LastOpenedText = "Yesterday",
            Currency = "USD"
        });
    }

    /// <summary>
    /// Initializes the welcome view by loading settings
    /// </summary>
    public async Task InitializeAsync()
    {
        // Settings must finish loading before the list and the startup flag are read; otherwise
        // both would reflect defaults rather than the stored values.
        await _appSettingsService.LoadAsync();
        LoadRecentFiles();
        // If the loaded value differs from the current field, this assignment runs the changed
        // hook, which writes the same value back and saves.
        OpenLastFileOnStartup = _appSettingsService.OpenLastFileOnStartup;
    }

    /// <summary>
    /// Persists the startup preference when it is toggled
    /// </summary>
    partial void OnOpenLastFileOnStartupChanged(bool value)
    {
        // Pushes the new value into the settings service before saving, so the save includes it.
        _appSettingsService.OpenLastFileOnStartup = value;
        _appSettingsService.SaveAsync();
    }
    
    /// <summary>
    /// Shows an error that happened during automatic startup file loading
    /// </summary>
    public void ShowFileOpenError(string message)
    {
        // Used by the host when an automatic startup open fails, so the error appears on this
        // screen.
        SetError(message);
    }

    /// <summary>
    /// Loads recent files from settings
    /// </summary>
    private void LoadRecentFiles()
    {
        // The list is rebuilt from scratch on every call, so clearing first keeps entries from
        // being duplicated when several triggers fire.
        RecentFiles.Clear();
        // The counter gives each row IconStyleIndex = index % 4. With five entries the styles are
        // 0, 1, 2, 3, 0.
        var index = 0;

        foreach (var recentFile in _appSettingsService.RecentFiles)
        {
            // Get file size if file exists
            var fileSizeText = string.Empty;
            // Size is looked up only for entries that settings report as existing. FileInfo checks
            // again because the file may have gone since.
            if (recentFile.FileExists)
            {
                // Any exception from the path or file system leaves the size text empty, so one
                // bad entry cannot stop the list from loading.
                try
                {
                    var fileInfo = new FileInfo(recentFile.FilePath);
                    if (fileInfo.Exists)
                    {
                        // Uses the length from the file system at load time, so the shown size can
                        // lag later writes until the next rebuild.
                        fileSizeText = FormatFileSize(fileInfo.Length);
                    }
                }
                catch
                {
                    // Ignore errors getting file size
                }
            }
            
            // Create a capture of the file for the closures
            var fileCapture = new RecentFileViewModel
            {
                FileName = recentFile.DisplayName,
                FilePath = recentFile.FilePath,
                LastOpenedText = FormatLastOpened(recentFile.LastOpened),
                Currency = recentFile.BaseCurrency,
                FileExists = recentFile.FileExists,
                IconStyleIndex = index % 4,
                FileSizeText = fileSizeText,
                // Server connection metadata
                ProviderType = recentFile.ProviderType,
                ConnectionSubtitle = recentFile.DisplaySubtitle,
                ServerName = recentFile.ServerName,
                DatabaseName = recentFile.DatabaseName,
                Host = recentFile.Host,
                Port = recentFile.Port,
                UseWindowsAuth = recentFile.UseWindowsAuth,
                EncryptedUsername = recentFile.EncryptedUsername,
                EncryptedPassword = recentFile.EncryptedPassword,
                IsPasswordProtected = recentFile.IsPasswordProtected,
                PasswordHint = recentFile.PasswordHint,
                OnOpen = (file) => OpenRecentFileCommand.Execute(file),
                OnRemove = (file) => RemoveRecentFileCommand.Execute(file)
            };

            // Each row's OnOpen and OnRemove route back into this view model's commands, passing
            // the row itself as the parameter.
            RecentFiles.Add(fileCapture);
            index++;
        }

        // Update bindings
        OnPropertyChanged(nameof(HasRecentFiles));
        // Raised after the loop so the empty-state message and the list visibility switch only
        // once, after the rebuild is complete.
        OnPropertyChanged(nameof(ShowNoRecentFilesMessage));
    }

    /// <summary>
    /// Formats file size in human-readable format
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        // Below 1 MiB the size is shown in whole kilobytes using integer division, so 1536 bytes
        // shows "1 KB" and anything under 1024 shows "0 KB". From 1 MiB up it shows one decimal,
        // so 1572864 bytes shows "1.5 MB".
        if (bytes < 1024 * 1024)
            return $"{bytes / 1024} KB";
        return $"{bytes / (1024.0 * 1024.0):F1} MB";
    }

    /// <summary>
    /// Handles settings changes
    /// </summary>
    private void OnAppSettingsChanged(object? sender, EventArgs e)
    {
        // Keeps the list in step with any change the settings service announces. Remove and clear
        // also call LoadRecentFiles directly after awaiting their save.
        LoadRecentFiles();
    }

    /// <summary>
    /// Formats the last opened date for display
    /// </summary>
    private static string FormatLastOpened(DateTime lastOpened)
    {
        var now = DateTime.Now;
        // ToLocalTime treats a value of Kind Unspecified as UTC and returns a Local value
        // unchanged, so stored times are compared in local time.
        var localLastOpened = lastOpened.ToLocalTime();
        var today = now.Date;
        var fileDate = localLastOpened.Date;

        // Comparison is by calendar date, not by elapsed hours. A file opened at 11:50 PM
        // yesterday shows "Yesterday" at 12:10 AM today.
        if (fileDate == today)
        {
            return $"Today {localLastOpened:h:mm tt}";
        }
        else if (fileDate == today.AddDays(-1))
        {
            return "Yesterday";
        }
        else if ((today - fileDate).TotalDays < 7)
        {
            return localLastOpened.ToString("dddd"); // Day of week
        }
        else
        {
            // Anything 7 or more days old shows the abbreviated month, day and year.
            return localLastOpened.ToString("MMM d, yyyy");
        }
    }

    /// <summary>
    /// Opens the new file wizard
    /// </summary>
    [RelayCommand]
    private void CreateNewFile()
    {
        // A fresh wizard is built on each open with the same services and TopLevel. Its completion
        // and cancel callbacks return control here.
        NewFileWizardViewModel = new NewFileWizardViewModel(
            _appSettingsService,
            _fileManagementService,
            _passwordProvider,
            _bankSyncService,
            _bankConnectionFactory,
            _scopedMediator,
            _desktopSettingsService)
        {
            TopLevel = TopLevel,
            OnComplete = OnWizardComplete,
            OnCancel = OnWizardCancel
        };
        // Setting this also refreshes ShowWizard, which the view uses to swap the wizard in.
        IsNewFileWizardOpen = true;
    }

    /// <summary>
    /// Handles wizard completion
    /// </summary>
    private async void OnWizardComplete(NewFileWizardViewModel wizard)
    {
        // The wizard closes in every case. The host is told only when the wizard reports success
        // and the file-management service has a current path.
        IsNewFileWizardOpen = false;

        if (wizard.WasSuccessful && _fileManagementService.CurrentFilePath != null)
        {
            // Notify parent that a file was opened
            OnFileOpened?.Invoke(_fileManagementService.CurrentFilePath);
        }

        // Dropping the instance ensures the next CreateNewFile starts with a clean wizard.
        NewFileWizardViewModel = null;
    }

    /// <summary>
    /// Handles wizard cancellation
    /// </summary>
    private void OnWizardCancel()
    {
        IsNewFileWizardOpen = false;
        NewFileWizardViewModel = null;
    }

    /// <summary>
    /// Opens an existing file via file picker
    /// </summary>
    [RelayCommand]
    private async Task OpenExistingFileAsync()
    {
        // Returns without an error when no TopLevel is set or the platform storage provider cannot
        // open files.
        if (TopLevel?.StorageProvider is not { CanOpen: true })
            return;

        // Start in the default database directory if configured
        var defaultPath = _appSettingsService.DefaultFilePath;
        IStorageFolder? suggestedLocation = null;
        // A start folder is suggested only when the configured directory exists.
        // TryGetFolderFromPathAsync may still give null, in which case the picker uses its own
        // default.
        if (Directory.Exists(defaultPath))
        {
            suggestedLocation = await TopLevel.StorageProvider.TryGetFolderFromPathAsync(defaultPath);
        }

        var files = await TopLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open OtterLedger File",
            AllowMultiple = false,
            SuggestedStartLocation = suggestedLocation,
            FileTypeFilter =
            [
                new FilePickerFileType("OtterLedger Files") { Patterns = ["*.oledger"] },
                new FilePickerFileType("All Files") { Patterns = ["*.*"] }
            ]
        });

        // A cancelled picker yields an empty list, so nothing happens.
        if (files.Count > 0)
        {
            // LocalPath turns the picker's file URI into a plain OS path for the file-management
            // service.
            var filePath = files[0].Path.LocalPath;
            await OpenFileAsync(filePath);
        }
    }

    /// <summary>
    /// Opens a recent file
    /// </summary>
    [RelayCommand]
    private async Task OpenRecentFile(RecentFileViewModel? file)
    {
        if (file == null || string.IsNullOrEmpty(file.FilePath))
            return;

        // Ignores clicks while another open is still running, so one row cannot be opened twice at
        // once.
        if (IsLoading) return;

        IsLoading = true;
        // The busy cursor stays for the whole method and is restored when the scope is disposed on
        // any exit.
        using var busy = BusyCursorScope.Enter();

        try
        {
            // The stored numeric ProviderType selects the path. SQLite entries open by file path
            // with their encryption flag and hint; every other provider goes through a server
            // connection.
            if ((DatabaseProvider)file.ProviderType == DatabaseProvider.Sqlite)
            {
                await OpenFileAsync(file.FilePath, file.IsPasswordProtected, file.PasswordHint);
            }
            else
            {
                await OpenServerRecentAsync(file);
            }
        }
        finally
        {
            // The inner open methods clear IsLoading in their own finally blocks; this one also
            // covers early returns, such as a cancelled credential prompt.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Re-opens a recent SQL Server / PostgreSQL file using its stored connection
    /// details. The password comes from the encrypted credential saved with the
    /// recent entry; otherwise the user is prompted, unless Windows authentication
    /// is used.
    /// </summary>
    private async Task OpenServerRecentAsync(RecentFileViewModel file)
    {
        var provider = (DatabaseProvider)file.ProviderType;

        // Both credentials come from the encrypted values saved with the recent entry.
        var username = _appSettingsService.DecryptCredential(file.EncryptedUsername);
        var password = _appSettingsService.DecryptCredential(file.EncryptedPassword);

        // A password is needed only for SQL Server or PostgreSQL entries that do not use Windows
        // authentication.
        var needsPassword = !file.UseWindowsAuth
            && provider is DatabaseProvider.SqlServer or DatabaseProvider.PostgreSql;

        // Records whether the first attempt used a stored password, which decides the wording of
        // the retry prompt.
        var hadSavedPassword = !string.IsNullOrEmpty(password);
        // With a stored password, saving stays on so a successful reconnect keeps it. A prompted
        // password uses the user's save choice instead.
        var savePassword = needsPassword;

        // The prompt shows the server name, falling back to the host and then to an empty string.
        var serverOrHost = file.ServerName ?? file.Host ?? string.Empty;
        var db = file.DatabaseName ?? string.Empty;
        var usernameForPrompt = username ?? string.Empty;

        // Prompts before the first attempt only when a password is needed and none was stored.
        // Cancelling here aborts without showing an error.
        if (needsPassword && string.IsNullOrEmpty(password))
        {
            var prompt = await _credentialPrompt.PromptAsync(new ServerCredentialRequest(
                provider, serverOrHost, db, usernameForPrompt, "Enter the password for this database."));
            if (!prompt.Confirmed)
            {
                return;
            }

            password = prompt.Password;
            savePassword = prompt.SavePassword;
        }

        IsLoading = true;
        // Clears any earlier message so a stale error does not sit beside the new attempt.
        ClearError();

        try
        {
            var info = BuildServerConnectionInfo(file, provider, username!, password!);
            // First attempt, using either the stored or the just-prompted password.
            var result = await _fileManagementService.ConnectToDatabaseAsync(info, savePassword);

            // The connection failed but we hit a password-required server: the saved
            // password was missing/wrong, or none was stored. Re-prompt and retry once.
            if (!result.Success && needsPassword)
            {
                // The message depends on where the failed password came from: stored or typed in
                // the first prompt.
                var message = hadSavedPassword
                    ? "Couldn't connect with the saved password. Re-enter it and try again."
                    : "Couldn't connect with the password you entered. Try again.";

                var prompt = await _credentialPrompt.PromptAsync(new ServerCredentialRequest(
                    provider, serverOrHost, db, usernameForPrompt, message));
                // Cancelling the retry prompt shows the first attempt's error rather than a
                // generic cancel message.
                if (!prompt.Confirmed)
                {
                    SetError(result.ErrorMessage ?? "Failed to connect to database");
                    return;
                }

                // Only one retry is made. Whatever this second attempt returns is final.
                info = BuildServerConnectionInfo(file, provider, username!, prompt.Password);
                result = await _fileManagementService.ConnectToDatabaseAsync(info, prompt.SavePassword);
            }

            if (result.Success)
            {
                // For server entries the recent entry's FilePath acts as the identifier handed to
                // the host.
                OnFileOpened?.Invoke(file.FilePath);
            }
            else
            {
                SetError(result.ErrorMessage ?? "Failed to connect to database");
            }
        }
        catch (Exception ex)
        {
            // An exception "A" with an inner exception "B" is shown as "Failed to connect to
            // database: A (B)".
            var innerMessage = ex.Message + (ex.InnerException != null ? $" ({ex.InnerException.Message})" : string.Empty);
            SetError($"Failed to connect to database: {innerMessage}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Builds the full connection descriptor for a recent server file from its
    /// saved metadata plus a resolved username/password.
    /// </summary>
    private static DatabaseConnectionInfo BuildServerConnectionInfo(
        RecentFileViewModel file, DatabaseProvider provider, string username, string password) =>
        new()
        {
            Provider = provider,
            Server = provider == DatabaseProvider.SqlServer ? file.ServerName : null,
            Host = provider == DatabaseProvider.PostgreSql ? (file.Host ?? file.ServerName) : null,
            Port = file.Port ?? 5432,
            DatabaseName = file.DatabaseName,
            UseWindowsAuth = file.UseWindowsAuth,
            DisplayName = file.FileName,
            Username = username,
            Password = password
        };

    /// <summary>
    /// Opens a file with error handling
    /// </summary>
    private async Task OpenFileAsync(string filePath, bool isKnownEncrypted = false, string? passwordHint = null)
    {
        // Shared by the picker, recent, restore and sample paths, so every file open gets the same
        // loading flag, error clearing and removal of missing entries.
        IsLoading = true;
        ClearError();

        try
        {
            var result = await _fileManagementService.OpenFileAsync(filePath);

            // An authentication failure, or a file the recent entry already marks as encrypted,
            // hands off to the password dialog. The plain open error is then not shown.
            if (!result.Success && (result.IsAuthenticationError || isKnownEncrypted))
            {
                await OpenEncryptedFileAsync(filePath, passwordHint);
                return;
            }

            if (result.Success)
            {
                OnFileOpened?.Invoke(filePath);
            }
            else
            {
                // Falls back to a generic message when the service gives none.
                SetError(result.ErrorMessage ?? "Failed to open file");

                // If file doesn't exist, remove from recent files
                if (result.ErrorMessage?.Contains("not found", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // A message containing "not found" in any case drops the path from the recent
                    // list.
                    await _appSettingsService.RemoveRecentFileAsync(filePath);
                }
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Asks for the database password in a modal dialog. The dialog view model receives the path
    /// and hint, and this method reports the file as opened only when that view model's
    /// DialogResult is true afterwards.
    /// </summary>
    private async Task OpenEncryptedFileAsync(string filePath, string? passwordHint)
    {
        // The modal dialog needs an owner Window; any other TopLevel kind gets an error instead.
        var window = TopLevel as Avalonia.Controls.Window;
        if (window is null)
        {
            SetError("Cannot show password dialog");
            return;
        }

        var vm = App.GetRequiredService<DatabasePasswordDialogViewModel>();
        vm.FileName = Path.GetFileName(filePath);
        vm.PasswordHint = passwordHint;
        vm.FilePath = filePath;

        var dialog = new DatabasePasswordDialog { DataContext = vm };
        // The dialog's own return value is ignored; the outcome is read from the view model after
        // it closes.
        await dialog.ShowDialog<bool?>(window);

        if (vm.DialogResult)
        {
            OnFileOpened?.Invoke(filePath);
        }
    }

    /// <summary>
    /// Removes a file from recent files list
    /// </summary>
    [RelayCommand]
    private async Task RemoveRecentFile(RecentFileViewModel? file)
    {
        // Null rows or rows without a path are ignored.
        if (file == null || string.IsNullOrEmpty(file.FilePath))
            return;

        // Removal is awaited before the rebuild, so the rebuilt list no longer contains the entry.
        await _appSettingsService.RemoveRecentFileAsync(file.FilePath);
        LoadRecentFiles();
    }

    /// <summary>
    /// Clears all recent files
    /// </summary>
    [RelayCommand]
    private async Task ClearRecentFiles()
    {
        // The list is rebuilt after clearing, which also switches the view to the empty-state
        // message.
        await _appSettingsService.ClearRecentFilesAsync();
        LoadRecentFiles();
    }

    /// <summary>
    /// Opens a dialog to select and restore a backup file
    /// </summary>
    [RelayCommand]
    private async Task RestoreFromBackup()
    {
        // A missing TopLevel and a missing backup service share one error message.
        if (TopLevel == null || _backupService == null)
        {
            SetError("Backup service is not available");
            return;
        }

        var storage = TopLevel.StorageProvider;
        if (!storage.CanOpen)
        {
            SetError("File picker is not available on this platform");
            return;
        }

        // Clears any earlier error only after the preconditions pass.
        ClearError();

        try
        {
            // First, let user select the backup file
            var backupFolder = _desktopSettingsService?.BackupFolder ?? _backupService?.GetDefaultBackupFolder();
            // The start folder comes from desktop settings, else from the backup service default.
            // Directory.Exists returns false for null, so no suggestion is made then.
            IStorageFolder? suggestedBackupLocation = null;
            if (Directory.Exists(backupFolder))
            {
                suggestedBackupLocation = await storage.TryGetFolderFromPathAsync(backupFolder);
            }

            // The first filter narrows to ZIP names shaped like the backup names described in the
            // filter's comment; the second accepts any ZIP.
            var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select Backup to Restore",
                AllowMultiple = false,
                SuggestedStartLocation = suggestedBackupLocation,
                FileTypeFilter =
                [
                    // BackupService names its backups <file>_<yyyy-MM-dd_HHmmss>.zip.
                    new FilePickerFileType("OtterLedger Backups") { Patterns = ["*_*-*-*_*.zip"] },
                    new FilePickerFileType("All ZIP Files") { Patterns = ["*.zip"] }
                ]
            });

            // Cancelling the picker returns before IsLoading is raised.
            if (files.Count == 0)
                return;

            var backupFilePath = files[0].Path.LocalPath;

            // Now let user select where to restore (with a suggested filename)
            var defaultPath = _appSettingsService.DefaultFilePath;
            IStorageFolder? suggestedLocation = null;
            if (Directory.Exists(defaultPath))
            {
                suggestedLocation = await storage.TryGetFolderFromPathAsync(defaultPath);
            }

            // The suggested name is "Restored_" plus the backup name without its extension and
            // with the fixed prefix removed wherever it occurs.
            var destinationFile = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Choose Where to Restore Database",
                DefaultExtension = ".oledger",
                SuggestedStartLocation = suggestedLocation,
                FileTypeChoices =
                [
                    new FilePickerFileType("OtterLedger Files") { Patterns = ["*.oledger"] }
                ],
                SuggestedFileName = "Restored_" + Path.GetFileNameWithoutExtension(backupFilePath)
                    .Replace("renlara_", "")
            });

            if (destinationFile == null)
                return;

            var destinationPath = destinationFile.Path.LocalPath;
            // Adds the extension if the user typed a name without it. The check ignores case, so
            // ".OLEDGER" is kept as typed.
            if (!destinationPath.EndsWith(".oledger", StringComparison.OrdinalIgnoreCase))
            {
                destinationPath += ".oledger";
            }

            // Raised only now, so time spent in the pickers does not count as loading.
            IsLoading = true;

            // Restore the backup
            var result = await _backupService.RestoreBackupToPathAsync(backupFilePath, destinationPath);

            // The restored file opens through the shared open path, so encrypted backups still get
            // the password dialog.
            if (result.Success)
            {
                // Open the restored file
                await OpenFileAsync(destinationPath);
            }
            else
            {
                SetError(result.ErrorMessage ?? "Failed to restore backup");
            }
        }
        catch (Exception ex)
        {
            // Catches picker and restore exceptions alike; the finally block still clears
            // IsLoading.
            SetError($"Failed to restore backup: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Deploys the sample database and opens it immediately.
    /// </summary>
    [RelayCommand]
    private async Task OpenSampleAsync()
    {
        // Without the sample service the command reports an error rather than doing nothing.
        if (_sampleDatabaseService == null)
        {
            SetError("Sample database service is not available");
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            // Deployment returns the path of the sample file, which then opens like any other
            // file.
            var sampleFilePath = await _sampleDatabaseService.DeploySampleDatabaseAsync();
            await OpenFileAsync(sampleFilePath);
        }
        catch (Exception ex)
        {
            SetError($"Failed to open sample data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Opens the Migrate Database dialog for picking databases to copy between providers
    /// </summary>
    [RelayCommand]
    private async Task MigrateDatabaseAsync()
    {
        // Returns quietly unless TopLevel is a Window, since the dialog needs an owner.
        if (TopLevel is not Avalonia.Controls.Window window) return;

        var vm = App.GetRequiredService<MigrateDatabaseViewModel>();
        // The migration dialog reports an opened database through its own callback, which is
        // forwarded unchanged to the host.
        vm.OnDatabaseOpened = identifier => OnFileOpened?.Invoke(identifier);

        var dialog = new MigrateDatabaseDialog { DataContext = vm };
        await dialog.ShowDialog(window);
    }

    /// <summary>
    /// Opens the Connect to Database dialog (SQL Server / PostgreSQL)
    /// </summary>
    [RelayCommand]
    private async Task ConnectToDatabaseAsync()
    {
        if (TopLevel is not Avalonia.Controls.Window window) return;

        // Built directly with the file-management service rather than resolved from the container.
        var vm = new ConnectToDatabaseDialogViewModel(_fileManagementService);
        var dialog = new ConnectToDatabaseDialog { DataContext = vm };
        await dialog.ShowDialog(window);

        // The host is told only when the dialog succeeded and produced a connection identifier.
        if (vm.WasSuccessful && vm.ConnectionIdentifier != null)
        {
            OnFileOpened?.Invoke(vm.ConnectionIdentifier);
        }
    }

    /// <summary>
    /// Whether the Connect to Database button should be shown
    /// </summary>
    public bool ShowConnectToDatabase =>
        _desktopSettingsService?.FeatureMultiProviderEnabled ?? false;

    /// <summary>
    /// Selects a UI theme and switches to it immediately.
    /// </summary>
    [RelayCommand]
    private void ChooseTheme(string themeName)
    {
        // Without desktop settings the theme cannot be stored, so nothing changes.
        if (_desktopSettingsService == null) return;
        // Names are matched case-sensitively; an unrecognised name changes nothing.
        if (!Enum.TryParse<AppTheme>(themeName, out var theme)) return;

        _desktopSettingsService.Theme = theme;
        // Marks that a theme has been chosen, alongside storing the theme itself.
        _desktopSettingsService.HasChosenTheme = true;

        // The theme is applied live only when the running application is this app's App type; the
        // stored setting still changes otherwise.
        if (Avalonia.Application.Current is App app)
        {
            // Light, Dark and System map to Avalonia's built-in variants; Black, Sunset and
            // Evening use the custom variants that App exposes.
            switch (theme)
            {
                case AppTheme.Light:
                    app.SetTheme(Avalonia.Styling.ThemeVariant.Light);
                    break;
                case AppTheme.Dark:
                    app.SetTheme(Avalonia.Styling.ThemeVariant.Dark);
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
                case AppTheme.System:
                    app.SetTheme(Avalonia.Styling.ThemeVariant.Default);
                    break;
            }
        }
    }
}
