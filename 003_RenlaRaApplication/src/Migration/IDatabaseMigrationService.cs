using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Migration;

/// <summary>
/// Copies the complete RenlaRa dataset (transactional + reference + settings
/// + attachments) from a source database to an empty target. Schema must already
/// be applied on the target (DatabaseMigrator) before this runs.
/// </summary>
public interface IDatabaseMigrationService
{
    /// <summary>
    /// Copies every table from source to target; the target must be empty with schema already
    /// applied. The settings passphrase is optional and may be null; reports progress through the
    /// given reporter and honours the token.
    /// </summary>
    Task<MigrationResult> MigrateAsync(
        DatabaseConnectionInfo source,
        DatabaseConnectionInfo target,
        IProgress<MigrationProgress> progress,
        CancellationToken ct,
        string? settingsPassphrase = null);

    /// <summary>
    /// Standalone preflight: connects and reports the actual failure detail
    /// without applying schema or copying — the same probe the migration runs
    /// first, exposed directly for the wizard's pre-migration Test.
    /// </summary>
    Task<DatabaseConnectionTestResult> TestTargetConnectionAsync(
        DatabaseConnectionInfo target,
        CancellationToken ct = default);
}
