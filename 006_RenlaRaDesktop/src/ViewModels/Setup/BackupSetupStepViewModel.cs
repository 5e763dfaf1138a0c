using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Backup configuration step - first-run wizard.
/// </summary>
public partial class BackupSetupStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;
    
    [ObservableProperty]
    private bool _backupsEnabled = true;
    
    [ObservableProperty]
    private BackupFrequency _selectedFrequency;
    
    [ObservableProperty]
    private string _backupPath;
    
    [ObservableProperty]
    private int _retentionCount = 5;
    
    [ObservableProperty]
    private bool _isCloudSyncedFolder;
    
    /// <summary>
    /// Gets the available retention options.
    /// </summary>
    public IReadOnlyList<int> RetentionOptions { get; } = [3, 5, 7, 10, 15, 20];

    public BackupSetupStepViewModel(WizardState state)
    {
        _state = state;
        // The default is assigned to the field first, so the string is never null before the saved
        // path is checked.
        _backupPath = GetDefaultBackupPath();
        BackupsEnabled = state.BackupsEnabled;
        SelectedFrequency = state.BackupFrequency;
        // A blank or whitespace saved path keeps the default under the Documents folder.
        if (!string.IsNullOrWhiteSpace(state.BackupPath))
            _backupPath = state.BackupPath;
        RetentionCount = state.BackupRetentionCount;
        
        // Check if backup path is in cloud-synced folder
        CheckCloudSync();
    }
    
    /// <summary>
    /// The view owns the folder picker; it listens for BrowseFolderRequested and replies through
    /// OnFolderSelected.
    /// </summary>
    [RelayCommand]
    private void BrowseForFolder()
    {
        BrowseFolderRequested?.Invoke(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// Called by view after folder is selected.
    /// </summary>
    public void OnFolderSelected(string folderPath)
    {
        BackupPath = folderPath;
    }
    
    [RelayCommand]
    private void ResetToDefaultPath()
    {
        BackupPath = GetDefaultBackupPath();
    }
    
    private static string GetDefaultBackupPath()
    {
        // .NET reports the Documents folder as "" where there is none (a Linux home without
        // ~/Documents); the home folder stands in then, so the path is never relative.
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrEmpty(documents))
        {
            documents = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        return Path.Combine(documents, "RenlaRa", "Backups");
    }
    
    partial void OnBackupPathChanged(string value)
    {
        CheckCloudSync();
    }
    
    private void CheckCloudSync()
    {
        if (string.IsNullOrWhiteSpace(BackupPath))
        {
            IsCloudSyncedFolder = false;
            return;
        }
        
        // Lowercased so that a name like "OneDrive" or "Dropbox" in any case matches; the check is
        // a plain substring test on the whole path.
        var path = BackupPath.ToLowerInvariant();
        IsCloudSyncedFolder = path.Contains("onedrive") 
            || path.Contains("dropbox") 
            || path.Contains("google drive")
            || path.Contains("googledrive")
            || path.Contains("icloud")
            || path.Contains("box sync");
    }

    /// <inheritdoc />
    public Task SaveStateAsync()
    {
        _state.BackupsEnabled = BackupsEnabled;
        _state.BackupFrequency = SelectedFrequency;
        _state.BackupPath = BackupPath;
        _state.BackupRetentionCount = RetentionCount;
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Fired when user requests to browse for a folder.
    /// </summary>
    public event EventHandler? BrowseFolderRequested;
}
