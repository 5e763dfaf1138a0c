/*
 * Reports the outcome of a backup operation, with factories for success, with or without a file
 * path and size, and for failure with a message.
 */
namespace RenlaRa.Application.Common.Interfaces;

public record DatabaseBackupResult(
    bool Success,
    string? ErrorMessage = null,
    string? BackupPath = null,
    long? BackupSizeBytes = null)
{
    public static DatabaseBackupResult Succeeded() => new(true);
    public static DatabaseBackupResult Succeeded(string backupPath, long? sizeBytes = null) => new(true, BackupPath: backupPath, BackupSizeBytes: sizeBytes);
    public static DatabaseBackupResult Failed(string errorMessage) => new(false, ErrorMessage: errorMessage);
}
