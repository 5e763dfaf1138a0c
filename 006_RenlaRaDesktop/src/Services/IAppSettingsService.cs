using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for persisting and loading application settings.
/// </summary>
public interface IAppSettingsService
{
    /// <summary>
    /// Raised when settings are saved and changes may have occurred (e.g., chart colors).
    /// </summary>
    event EventHandler<EventArgs>? SettingsChanged;

    /// <summary>
    /// Current loaded settings instance.
    /// </summary>
    AppSettings Settings { get; }

    /// <summary>
    /// List of recently opened files.
    /// </summary>
    IReadOnlyList<RecentFile> RecentFiles { get; }

    /// <summary>
    /// Path of the last opened file.
    /// </summary>
    string? LastOpenedFile { get; }

    /// <summary>
    /// Whether to automatically open the last file on startup.
    /// </summary>
    bool OpenLastFileOnStartup { get; set; }

    /// <summary>
    /// Maximum number of recent files to remember.
    /// </summary>
    int MaxRecentFiles { get; set; }

    /// <summary>
    /// Default file path for open/save dialogs.
    /// </summary>
    string? DefaultFilePath { get; set; }

    /// <summary>
    /// Loads settings from disk. Safe to call multiple times.
    /// </summary>
    Task LoadAsync();

    /// <summary>
    /// Saves current settings to disk.
    /// </summary>
    Task SaveAsync();

    /// <summary>
    /// Adds or updates a file in the recent files list and sets it as last opened.
    /// </summary>
    Task AddRecentFileAsync(string filePath, string baseCurrency, bool isPasswordProtected = false, string? passwordHint = null);

    /// <summary>
    /// Adds or updates a database connection in the recent files list and sets it as last opened.
    /// </summary>
    Task AddRecentConnectionAsync(
        RenlaRa.Application.Common.Models.DatabaseConnectionInfo connectionInfo,
        string baseCurrency,
        bool savePassword = true);

    /// <summary>
    /// Removes a file from the recent files list.
    /// </summary>
    Task RemoveRecentFileAsync(string filePath);

    /// <summary>
    /// Clears all recent files entries.
    /// </summary>
    Task ClearRecentFilesAsync();

    /// <summary>
    /// Updates the last opened file timestamp for a file path.
    /// </summary>
    Task SetLastOpenedFileAsync(string filePath);

    /// <summary>
    /// Removes recent file entries whose paths no longer exist on disk.
    /// Only applies to local file entries, not database connections.
    /// </summary>
    Task CleanupMissingFilesAsync();

    /// <summary>
    /// Returns the application data folder used for settings.
    /// </summary>
    string GetAppDataFolder();

    /// <summary>
    /// Returns the settings JSON file path.
    /// </summary>
    string GetSettingsFilePath();

    /// <summary>
    /// Encrypts a credential for storage in the settings file.
    /// </summary>
    string EncryptCredential(string plainText);

    /// <summary>
    /// Decrypts a credential previously encrypted with <see cref="EncryptCredential"/>.
    /// </summary>
    string DecryptCredential(string encrypted);
}
