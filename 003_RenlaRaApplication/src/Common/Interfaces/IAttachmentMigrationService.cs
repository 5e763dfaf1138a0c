namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Migrates inline BLOB attachments to content-addressed file storage.
/// Runs once on startup, idempotent (checks attachments_migrated flag).
/// </summary>
public interface IAttachmentMigrationService
{
    /// <summary>
    /// Safe to call on every startup because the attachments_migrated flag stops a second run.
    /// </summary>
    Task MigrateIfNeededAsync(string databaseFilePath);
    /// <summary>
    /// Takes no path and no token, unlike the attachment migration above.
    /// </summary>
    Task MigrateStatementsIfNeededAsync();
}
