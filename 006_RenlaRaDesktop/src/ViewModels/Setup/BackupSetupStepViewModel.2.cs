using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Setup step for configuring automatic encrypted backups.
/// </summary>
public partial class BackupSetupStepViewModel : SetupStepViewModel
{
    /// <summary>
    /// Raised when the user asks to pick a backup folder.
    /// </summary>
    public event EventHandler? BrowseForFolderRequested;

    /// <summary>
    /// Backups are on by default, so finishing setup without touching this step leaves daily
    /// backups enabled.
    /// </summary>
    [ObservableProperty]
    private bool _backupsEnabled = true;

    [ObservableProperty]
    private BackupFrequency _selectedFrequency = BackupFrequency.Daily;

    /// <summary>
    /// Null until a folder is chosen through the event raised by BrowseForFolder.
    /// </summary>
    [ObservableProperty]
    private string? _backupPath;

    [RelayCommand]
    private void BrowseForFolder()
    {
        // Folder picking is handed to the view through this event, since the view model has no
        // window to show a dialog.
        BrowseForFolderRequested?.Invoke(this, EventArgs.Empty);
    }

    [ObservableProperty]
    private bool _isCloudSyncedFolder;

    /// <summary>
    /// RetentionCount should stay one of these values so the picker can show it; the default 5 is
    /// in the list.
    /// </summary>
    public IReadOnlyList<int> RetentionOptions { get; } = new[] { 3, 5, 10, 14 };

    [ObservableProperty]
    private int _retentionCount = 5;
}

/// <summary>
/// Backup frequency options.
/// </summary>
public enum BackupFrequency
{
    EveryTime,
    Hourly,
    Daily,
    Weekly
}
