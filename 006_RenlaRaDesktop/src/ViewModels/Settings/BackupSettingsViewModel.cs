/*
 * Drives the backup settings page: it mirrors the auto-backup choices into the desktop settings
 * service, lists recent backups from the chosen folder, and runs the create, restore, delete and
 * passphrase dialogs. The constructor fills fixed option lists, loads the stored settings into
 * them, then starts the backup listing and the shared-settings status refresh without waiting for
 * either. Generated change hooks write each selection straight back to the settings service, and a
 * folder change also reloads the list. The create and restore commands are guarded by the
 * IsCreatingBackup and IsRestoring flags, failures go through SetError, and success messages clear
 * themselves after a delay.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.Settings;
using Serilog;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class BackupSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IBackupService _backupService;
    private readonly IInstanceSettingsService? _instanceSettings;
    /// <summary>
    /// Both of these are optional. A null _instanceSettings makes the shared-settings flags read
    /// false, and a null _providerFactory makes IsServerDatabase true.
    /// </summary>
    private readonly IDatabaseProviderFactory? _providerFactory;
    /// <summary>
    /// Each LoadRecentBackupsAsync call takes the next number from this counter. A call that finds
    /// the counter has moved past its number after its first await drops its results.
    /// </summary>
    private int _loadGeneration;

    // Auto-Backup Settings
    [ObservablePropertyAttribute]
    private bool _autoBackupEnabled;

    [ObservablePropertyAttribute]
    private BackupFrequencyOption? _selectedBackupFrequency;

    [ObservablePropertyAttribute]
    private RetentionOption? _selectedRetention;

    [ObservablePropertyAttribute]
    private string _backupFolder = string.Empty;

    [ObservablePropertyAttribute]
    private bool _isCreatingBackup;

    [ObservablePropertyAttribute]
    private string? _lastBackupDate;

    [ObservablePropertyAttribute]
    private string? _lastBackupSize;

    [ObservablePropertyAttribute]
    private bool _isRestoring;

    [ObservablePropertyAttribute]
    private string? _restoreMessage;

    [ObservablePropertyAttribute]
    private string? _successMessage;

    // Shared settings unlock state
    [ObservablePropertyAttribute]
    [NotifyPropertyChangedFor(nameof(SharedSettingsStatus))]
    private bool _instanceHasPassphrase;

    /// <summary>
    /// Both unlock flags raise a change notification for SharedSettingsStatus, so the status text
    /// updates whenever either flag is set.
    /// </summary>
    [ObservablePropertyAttribute]
    [NotifyPropertyChangedFor(nameof(SharedSettingsStatus))]
    private bool _instanceSettingsUnlocked;

    /// <summary>
    /// The comparison is against Sqlite, so a null factory (null != Sqlite) counts as a server
    /// database.
    /// </summary>
    public bool IsServerDatabase => _providerFactory?.ActiveProvider != DatabaseProvider.Sqlite;

    public string SharedSettingsStatus
    {
        get
        {
            // The checks run in order: a local file gives the not-applicable text, then a missing
            // passphrase, then the unlock state picks between the last two messages.
            if (!IsServerDatabase) return "Not applicable for local files.";
            if (!InstanceHasPassphrase) return "No passphrase set — secrets are not shared yet.";
            return InstanceSettingsUnlocked
                ? "Unlocked on this machine."
                : "Locked — enter the passphrase to use shared secrets.";
        }
    }

    public ObservableCollection<BackupFrequencyOption> BackupFrequencies { get; } = new();
    public ObservableCollection<RetentionOption> RetentionOptions { get; } = new();
    public ObservableCollection<BackupFileViewModel> RecentBackups { get; } = new();

    public BackupSettingsViewModel(
        IDesktopSettingsService settingsService,
        IBackupService backupService,
        IInstanceSettingsService? instanceSettings = null,
        IDatabaseProviderFactory? providerFactory = null)
    {
        _settingsService = settingsService;
        _backupService = backupService;
        _instanceSettings = instanceSettings;
        _providerFactory = providerFactory;

        // InitializeOptions has to run first. LoadCurrentSettings looks up entries in these
        // collections and falls back to First(), which throws on an empty collection. Setting the
        // properties also fires the change hooks, which write the loaded values back to the
        // settings service.
        InitializeOptions();
        LoadCurrentSettings();
        // Both tasks are started and not awaited, so the constructor returns before the list or
        // the status is filled. Assigning BackupFolder in LoadCurrentSettings may already have
        // started a load, and the generation counter keeps only the newest one.
        _ = LoadRecentBackupsAsync();
        _ = RefreshSharedSettingsStatusAsync();
    }

    private void InitializeOptions()
    {
        BackupFrequencies.Add(new BackupFrequencyOption(BackupFrequency.Daily, "Daily"));
        BackupFrequencies.Add(new BackupFrequencyOption(BackupFrequency.Weekly, "Weekly"));
        BackupFrequencies.Add(new BackupFrequencyOption(BackupFrequency.Monthly, "Monthly"));

        RetentionOptions.Add(new RetentionOption(7, "7 backups"));
        RetentionOptions.Add(new RetentionOption(14, "14 backups"));
        RetentionOptions.Add(new RetentionOption(30, "30 backups"));
        RetentionOptions.Add(new RetentionOption(60, "60 backups"));
        RetentionOptions.Add(new RetentionOption(90, "90 backups"));
    }

    private void LoadCurrentSettings()
    {
        AutoBackupEnabled = _settingsService.AutoBackupEnabled;

        // If the stored frequency matches no option, the first entry (Daily) is selected.
        SelectedBackupFrequency = BackupFrequencies.FirstOrDefault(f => f.Frequency == _settingsService.BackupFrequency)
            ?? BackupFrequencies.First();

        // A stored count outside 7/14/30/60/90 falls back to 30. For example, a stored 10 selects
        // the "30 backups" option, and its change hook then stores 30.
        SelectedRetention = RetentionOptions.FirstOrDefault(r => r.Count == _settingsService.BackupRetentionCount)
            ?? RetentionOptions.First(r => r.Count == 30);

        // A null or empty stored folder is replaced by the service's default folder.
        // OnBackupFolderChanged then persists that default.
        BackupFolder = string.IsNullOrEmpty(_settingsService.BackupFolder)
            ? _backupService.GetDefaultBackupFolder()
            : _settingsService.BackupFolder;
    }

    partial void OnAutoBackupEnabledChanged(bool value)
    {
        // This runs on every change, including the initial load, so the settings service always
        // holds the value shown.
        _settingsService.AutoBackupEnabled = value;
    }

    partial void OnSelectedBackupFrequencyChanged(BackupFrequencyOption? value)
    {
        // A null selection is not written, so the stored frequency stays as it was.
        if (value != null)
        {
            _settingsService.BackupFrequency = value.Frequency;
        }
    }

    partial void OnSelectedRetentionChanged(RetentionOption? value)
    {
        if (value != null)
        {
            _settingsService.BackupRetentionCount = value.Count;
        }
    }

    partial void OnBackupFolderChanged(string value)
    {
        _settingsService.BackupFolder = value;
        // Changing the folder reloads the list for the new location without waiting for it.
        _ = LoadRecentBackupsAsync();
    }

    private async Task LoadRecentBackupsAsync()
    {
        // The list is cleared before the await, so it stays empty until the service returns. When
        // reloads overlap, only the newest one appends its rows.
        var generation = ++_loadGeneration;
        RecentBackups.Clear();

        // Passes 5 as the number of recent backups to fetch for the current folder.
        var backups = await _backupService.GetBackupsAsync(BackupFolder, 5);
        if (generation != _loadGeneration)
        {
            return;
        }
        foreach (var backup in backups)
        {
            RecentBackups.Add(new BackupFileViewModel
            {
                FileName = backup.FileName,
                FilePath = backup.FilePath,
                CreatedDate = backup.CreatedDate,
                FileSize = backup.FormattedSize,
                Description = backup.Description
            });
        }

        // The summary comes from a separate query. When there is no backup, it shows placeholder
        // text instead of leaving the old values.
        var latest = await _backupService.GetLatestBackupAsync(BackupFolder);
        if (latest != null)
        {
            LastBackupDate = latest.FormattedDate;
            LastBackupSize = latest.FormattedSize;
        }
        else
        {
            LastBackupDate = "No backups yet";
            LastBackupSize = "-";
        }
    }

    [RelayCommand]
    private async Task ManagePassphraseAsync()
    {
        try
        {
            var window = App.MainWindow;
            if (window == null) return;

            var vm = App.GetRequiredService<PassphraseUnlockDialogViewModel>();
            // Setup is treated as first-time when there is no instance settings service or no
            // passphrase exists yet. The null check short-circuits before the service is called.
            vm.IsFirstTimeSetup = _instanceSettings == null || !await _instanceSettings.HasPassphraseAsync();
            var dialog = new PassphraseUnlockDialog { DataContext = vm };
            await dialog.ShowDialog<bool?>(window);

            // The dialog's result is ignored, and the unlock state is read from the service
            // instead. Loading instance settings has its own catch, so a failure there is logged
            // and the status refresh still runs.
            if (_instanceSettings?.IsUnlocked == true)
            {
                try { await _settingsService.LoadInstanceSettingsAsync(); }
                catch (Exception ex) { Log.Warning(ex, "[BackupSettingsVM] LoadInstanceSettingsAsync after unlock failed"); }
            }

            await RefreshSharedSettingsStatusAsync();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "[BackupSettingsVM] ManagePassphraseAsync failed");
        }
    }

    [RelayCommand]
    private async Task ChangePassphraseAsync()
    {
        try
        {
            var window = App.MainWindow;
            if (window == null) return;

            var vm = App.GetRequiredService<ChangePassphraseDialogViewModel>();
            var dialog = new ChangePassphraseDialog { DataContext = vm };
            // The change dialog's result is also ignored, and the status is refreshed however it
            // closed.
            await dialog.ShowDialog<bool?>(window);

            await RefreshSharedSettingsStatusAsync();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "[BackupSettingsVM] ChangePassphraseAsync failed");
        }
    }

    [RelayCommand]
    private async Task BrowseBackupFolderAsync()
    {
        try
        {
            var topLevel = GetTopLevel();
            if (topLevel == null) return;

            var result = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "Select Backup Folder",
                AllowMultiple = false
            });

            // A cancelled picker returns an empty list. Only a non-empty local path is used;
            // assigning it persists the folder and reloads the list through OnBackupFolderChanged.
            if (result.Count > 0)
            {
                var path = result[0].TryGetLocalPath();
                if (!string.IsNullOrEmpty(path))
                {
                    BackupFolder = path;
                }
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to browse for folder: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        // This stops a second create while one is running. The flag is set only after the name
        // dialog returns.
        if (IsCreatingBackup)
        {
            return;
        }

        // Get the owner window for the dialog
        var window = GetTopLevel() as Window;
        if (window == null)
        {
            return;
        }

        // Show dialog to get backup name
        var backupName = await TextInputDialog.ShowAsync(
            window,
            "Name This Backup",
            "Add a short label so you can recognize this backup later (optional):",
            "e.g., Before year-end cleanup",
            "Create Backup");

        // User cancelled the dialog
        if (backupName is null)
        {
            return;
        }

        IsCreatingBackup = true;
        // The previous error and success text are cleared, so only this attempt's outcome is
        // shown.
        ClearError();
        SuccessMessage = null;

        try
        {
            var result = await _backupService.CreateBackupAsync(BackupFolder);
            if (result.Success)
            {
                // Save metadata with custom description
                if (result.FilePath != null)
                {
                    var fileName = Path.GetFileName(result.FilePath);
                    var description = string.IsNullOrWhiteSpace(backupName) ? "Manual backup" : backupName;
                    await _backupService.SaveBackupMetadataAsync(BackupFolder, fileName, description, "manual");
                }

                // The list is reloaded once to show the new file. It is reloaded again after
                // cleanup, so entries removed under the retention count (for example 30) disappear
                // too.
                await LoadRecentBackupsAsync();

                // Cleanup old backups
                if (SelectedRetention != null)
                {
                    await _backupService.CleanupOldBackupsAsync(BackupFolder, SelectedRetention.Count);
                    await LoadRecentBackupsAsync();
                }

                // The message stays for 5 seconds. IsCreatingBackup stays true during that delay
                // because the finally block runs only after it.
                SuccessMessage = "Backup created successfully!";
                await Task.Delay(5000);
                SuccessMessage = null;
            }
            else
            {
                SetError(result.ErrorMessage ?? "Failed to create backup");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to create backup: {ex.Message}");
        }
        finally
        {
            IsCreatingBackup = false;
        }
    }

    [RelayCommand]
    private async Task RestoreBackupAsync(BackupFileViewModel backup)
    {
        // This ignores a restore request while another restore is still running.
        if (IsRestoring)
        {
            return;
        }

        // With no main window, the confirmation helper returns false, so no restore starts.
        var confirmed = await ShowConfirmationDialogAsync(
            "Restore Backup",
            $"Are you sure you want to restore from '{backup.FileName}'?\n\nThis will replace your current data with the backup. A safety copy of your current file will be created before restoring.",
            "Restore");

        if (!confirmed)
        {
            return;
        }

        IsRestoring = true;
        RestoreMessage = $"Restoring from {backup.FileName}...";
        ClearError();
        SuccessMessage = null;

        try
        {
            // RestoreMessage is cleared on every outcome: success, reported failure and exception.
            var result = await _backupService.RestoreBackupAsync(backup.FilePath);
            if (result.Success)
            {
                RestoreMessage = null;
                SuccessMessage = $"Successfully restored from {backup.FileName}";
                // IsRestoring remains true through this 5-second delay, so another restore is
                // ignored until it ends.
                await Task.Delay(5000);
                SuccessMessage = null;
            }
            else
            {
                RestoreMessage = null;
                SetError(result.ErrorMessage ?? "Failed to restore backup");
            }
        }
        catch (Exception ex)
        {
            RestoreMessage = null;
            SetError($"Failed to restore backup: {ex.Message}");
        }
        finally
        {
            IsRestoring = false;
        }
    }

    [RelayCommand]
    private async Task DeleteBackupAsync(BackupFileViewModel backup)
    {
        var confirmed = await ShowConfirmationDialogAsync(
            "Delete Backup",
            $"Are you sure you want to delete '{backup.FileName}'?\n\nThis action cannot be undone.",
            "Delete");

        if (!confirmed)
        {
            return;
        }

        try
        {
            // A false result is reported as a missing file, while exceptions get their own
            // message.
            var deleted = await _backupService.DeleteBackupAsync(backup.FilePath);
            if (deleted)
            {
                // The list is reloaded before the confirmation is shown, which stays for 3
                // seconds.
                await LoadRecentBackupsAsync();
                SuccessMessage = $"Deleted {backup.FileName}";
                await Task.Delay(3000);
                SuccessMessage = null;
            }
            else
            {
                SetError("Backup file not found");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete backup: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task RestoreFromFileAsync()
    {
        try
        {
            var topLevel = GetTopLevel();
            // Unlike the other commands, a missing window is reported to the user rather than
            // silently ignored.
            if (topLevel == null)
            {
                SetError("Could not access the main window. Please try again.");
                return;
            }

            IReadOnlyList<IStorageFile> result;
            try
            {
                // Get folder for suggested location
                IStorageFolder? startFolder = null;
                // A start location is suggested only for an existing folder. If that lookup
                // throws, the picker opens at its default location.
                if (!string.IsNullOrEmpty(BackupFolder) && Directory.Exists(BackupFolder))
                {
                    try
                    {
                        startFolder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(BackupFolder);
                    }
                    catch
                    {
                        // If TryGetFolderFromPathAsync fails, continue without suggested location
                    }
                }

                // The .zip filter is listed first and the all-files filter second, so any file can
                // still be picked.
                result = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Select Backup File to Restore",
                    AllowMultiple = false,
                    SuggestedStartLocation = startFolder,
                    FileTypeFilter = new[]
                    {
                        new FilePickerFileType("OtterLedger Backup")
                        {
                            Patterns = new[] { "*.zip" }
                        },
                        new FilePickerFileType("All Files")
                        {
                            Patterns = new[] { "*.*" }
                        }
                    }
                });
            }
            catch (Exception dialogEx)
            {
                // A picker failure is reported and ends the command before any restore state is
                // touched.
                SetError($"Could not open file picker: {dialogEx.Message}");
                return;
            }

            if (result.Count > 0)
            {
                var file = result[0];
                var path = file.TryGetLocalPath();

                // A file without a local path is ignored, with no message.
                if (!string.IsNullOrEmpty(path))
                {
                    var fileName = Path.GetFileName(path);
                    var confirmed = await ShowConfirmationDialogAsync(
                        "Restore Backup",
                        $"Are you sure you want to restore from '{fileName}'?\n\nThis will replace your current data with the backup. A safety copy of your current file will be created before restoring.",
                        "Restore");

                    if (!confirmed)
                    {
                        return;
                    }

                    // A restore from the list may still be running, in which case none is started here.
                    if (IsRestoring)
                    {
                        return;
                    }

                    IsRestoring = true;
                    RestoreMessage = $"Restoring from {fileName}...";
                    ClearError();
                    SuccessMessage = null;

                    try
                    {
                        var restoreResult = await _backupService.RestoreBackupAsync(path);
                        if (restoreResult.Success)
                        {
                            RestoreMessage = null;
                            SuccessMessage = $"Successfully restored from {fileName}";
                            await Task.Delay(5000);
                            SuccessMessage = null;
                        }
                        else
                        {
                            RestoreMessage = null;
                            SetError(restoreResult.ErrorMessage ?? "Failed to restore backup");
                        }
                    }
                    catch (Exception ex)
                    {
                        RestoreMessage = null;
                        SetError($"Failed to restore backup: {ex.Message}");
                    }
                    finally
                    {
                        IsRestoring = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to browse for file: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task RefreshBackupsAsync()
    {
        await LoadRecentBackupsAsync();
    }

    [RelayCommand]
    private async Task OpenBackupFolderAsync()
    {
        try
        {
            // The folder is created if it is missing, so the launcher always has a directory to
            // open.
            if (!Directory.Exists(BackupFolder))
            {
                Directory.CreateDirectory(BackupFolder);
            }

            var topLevel = GetTopLevel();
            if (topLevel != null)
            {
                await topLevel.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(BackupFolder));
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to open backup folder: {ex.Message}");
        }
    }

    public async Task RefreshSharedSettingsStatusAsync()
    {
        try
        {
            // Without the service, or on a local SQLite database, both flags are reset to false.
            // If the service throws, the warning is logged and the flags keep their previous
            // values.
            if (_instanceSettings == null || !IsServerDatabase)
            {
                InstanceHasPassphrase = false;
                InstanceSettingsUnlocked = false;
                return;
            }

            InstanceHasPassphrase = await _instanceSettings.HasPassphraseAsync();
            InstanceSettingsUnlocked = _instanceSettings.IsUnlocked;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "[BackupSettingsVM] Failed to refresh shared settings status");
        }
    }

    private static TopLevel? GetTopLevel()
    {
        // A window is returned only under the classic desktop lifetime. Otherwise the result is
        // null, and callers return early.
        if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            return desktop.MainWindow;
        }
        return null;
    }

    private static async Task<bool> ShowConfirmationDialogAsync(string title, string message, string confirmText)
    {
        var window = GetTopLevel() as Window;
        if (window == null)
        {
            // No window counts as not confirmed, so callers skip the action.
            return false;
        }

        return await ConfirmationDialog.ShowAsync(window, title, message, confirmText);
    }
}
