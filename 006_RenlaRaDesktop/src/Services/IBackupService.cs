using System.Collections.Generic;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Creates, lists, restores and prunes backups of the currently renlara. Folder-based calls work
/// within one backup folder, whose sidecar JSON holds each backup's description and type by file
/// name. GetBackupsAsync returns newest first, capped at maxCount (default 10). With retentionCount
/// 5 and 8 backups present, CleanupOldBackupsAsync removes the oldest 3.
/// </summary>
public interface IBackupService
{
    /// <summary>Create a backup of the current file.</summary>
    /// <param name="backupFolder">Destination folder.</param>
    /// <returns>Result with path and size.</returns>
    Task<BackupResult> CreateBackupAsync(string backupFolder);

    /// <summary>Restore a backup.</summary>
    /// <param name="backupFilePath">Path to the backup file.</param>
    /// <returns>Result with path.</returns>
    Task<BackupResult> RestoreBackupAsync(string backupFilePath);

    /// <summary>Restore a backup to a specific directory, skipping the file dialog.</summary>
    Task<BackupResult> RestoreBackupToPathAsync(string backupFilePath, string destinationPath);

    /// <summary>List backups in a folder matching the current file's base name.</summary>
    /// <param name="backupFolder">Folder to search.</param>
    /// <param name="maxCount">Max results to return.</param>
    /// <returns>Ordered list of backups newest first.</returns>
    Task<IReadOnlyList<BackupFileInfo>> GetBackupsAsync(string backupFolder, int maxCount = 10);

    /// <summary>Find latest backup in folder.</summary>
    Task<BackupFileInfo?> GetLatestBackupAsync(string backupFolder);

    /// <summary>Delete old backups keeping only the most recent retentionCount.</summary>
    Task<int> CleanupOldBackupsAsync(string backupFolder, int retentionCount);

    /// <summary>Default folder for backups.</summary>
    string GetDefaultBackupFolder();

    /// <summary>Perform auto-backup check and create backup if needed.</summary>
    Task<bool> PerformAutoBackupIfNeededAsync(string backupFolder, BackupFrequency frequency);

    /// <summary>Delete a single backup file.</summary>
    Task<bool> DeleteBackupAsync(string backupFilePath);

    /// <summary>Save a backup's metadata (description, type) to the sidecar JSON file.</summary>
    Task SaveBackupMetadataAsync(string backupFolder, string fileName, string? description, string type);

    /// <summary>Load backup metadata from the sidecar JSON file.</summary>
    Task<Dictionary<string, BackupMetadataEntry>> LoadBackupMetadataAsync(string backupFolder);

    /// <summary>Remove a backup's metadata entry from the sidecar file.</summary>
    Task RemoveBackupMetadataAsync(string backupFolder, string fileName);
}
