namespace RenlaRa.Application.Common.Interfaces;

public interface IDatabaseBackupProvider
{
    /// <summary>
    /// Returns a result rather than throwing, so callers check Success and read ErrorMessage on
    /// failure.
    /// </summary>
    Task<DatabaseBackupResult> CreateBackupAsync(string connectionIdentifier, string destinationPath, CancellationToken ct = default);
    Task<DatabaseBackupResult> RestoreBackupAsync(string connectionIdentifier, string backupFilePath, CancellationToken ct = default);
    /// <summary>
    /// Lets callers find out before a create or restore whether this provider can run at all.
    /// </summary>
    Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default);
    string BackupFileExtension { get; }

    /// <summary>
    /// True when <see cref="CreateBackupAsync"/> produces a file by itself (for example
    /// SQL Server's BACKUP DATABASE, which the engine writes server-side) rather than by
    /// copying a local file. Defaults to false.
    /// </summary>
    bool ProducesServerSideBackup => false;
}
