using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.SqlServer;

/// <summary>
/// SQL Server backup provider using native BACKUP DATABASE and RESTORE DATABASE commands.
/// Requires the SQL Server instance's backup directory to be writable (the service account
/// must have permission to write to it). SQL Server performs the file I/O directly - the
/// backup path is resolved from the instance default backup directory, not from the local machine.
/// </summary>
public class SqlServerBackupProvider : IDatabaseBackupProvider
{
    private readonly ILogger _logger;

    public string BackupFileExtension => ".bak";

    public bool ProducesServerSideBackup => true;

    public SqlServerBackupProvider(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Only the file name of destinationPath is kept; the file is written by the server into its
    /// own default backup folder, and the returned path is the server-side one.
    /// </summary>
    public async Task<DatabaseBackupResult> CreateBackupAsync(
        string connectionIdentifier,
        string destinationPath,
        CancellationToken ct = default)
    {
        try
        {
            var dbName = GetDatabaseName(connectionIdentifier);
            if (string.IsNullOrEmpty(dbName))
            {
                return DatabaseBackupResult.Failed("Could not determine database name from connection string. Ensure 'Initial Catalog' or 'Database' is specified.");
            }

            // Connect to master database for the backup command
            var masterConnString = ReplaceDatabaseInConnectionString(connectionIdentifier, "master");

            await using var connection = new SqlConnection(masterConnString);
            await connection.OpenAsync(ct);

            // Get the server's default backup directory and construct a proper SERVER-acceptable path.
            // Only the file name of the destination is used; a local directory has no meaning on the server.
            var serverBackupDir = await GetServerDefaultBackupDirectoryAsync(connection, ct);
            // Without a server backup folder no server-valid path can be built, so the backup is
            // refused rather than written to a client-side path.
            if (string.IsNullOrEmpty(serverBackupDir))
            {
                return DatabaseBackupResult.Failed(
                    "Could not determine the SQL Server default backup directory. " +
                    "Ensure the account can read server settings, or configure a backup directory on the server.");
            }

            var fileName = Path.GetFileName(destinationPath);
            if (string.IsNullOrEmpty(fileName))
            {
                // A destination that is a bare directory yields an empty file name; a timestamped
                // name such as Ledger_2024-03-05_141500.bak is used instead.
                fileName = $"{dbName}_{DateTime.Now:yyyy-MM-dd_HHmmss}.bak";
            }

            var serverBackupPath = JoinServerPath(serverBackupDir, fileName);

            // The database name cannot be a parameter in BACKUP, so it is bracketed;
            // GetDatabaseName has already rejected names containing ']'. FORMAT, INIT overwrite
            // any existing media set in that file.
            var backupCommand = $"BACKUP DATABASE [{dbName}] TO DISK = @backupPath WITH FORMAT, INIT";

            await using (var command = new SqlCommand(backupCommand, connection))
            {
                command.CommandTimeout = 0; // No timeout for potentially long backup operations
                command.Parameters.AddWithValue("@backupPath", serverBackupPath);

                await command.ExecuteNonQueryAsync(ct);
            }

            // Query backup size from msdb
            long? sizeBytes = null;
            // The size lookup is best-effort: the backup has already succeeded, so a failure here
            // only leaves the size null.
            try
            {
                // Takes the newest backupset row for this database name, which may belong to
                // another backup that finished at the same time.
                await using var sizeCmd = new SqlCommand(
                    "SELECT TOP 1 backup_size FROM msdb.dbo.backupset WHERE database_name = @db ORDER BY backup_finish_date DESC",
                    connection);
                sizeCmd.Parameters.AddWithValue("@db", dbName);
                var sizeResult = await sizeCmd.ExecuteScalarAsync(ct);
                if (sizeResult != null && sizeResult != DBNull.Value)
                {
                    sizeBytes = Convert.ToInt64(sizeResult);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not read backup size from msdb.backupset (non-fatal)");
            }

            _logger.LogInformation("SQL Server backup completed: {DbName} -> {Path} ({Size} bytes)", dbName, serverBackupPath, sizeBytes);
            return DatabaseBackupResult.Succeeded(serverBackupPath, sizeBytes);
        }
        catch (SqlException ex) when (ex.Number == 3013) // BACKUP DATABASE is terminating abnormally
        {
            _logger.LogError(ex, "SQL Server backup failed");
            return DatabaseBackupResult.Failed($"SQL Server backup failed: {ex.Message}. Ensure the SQL Server service account has write access to the backup directory.");
        }
        catch (SqlException ex) when (ex.Number == 262 || ex.Number == 3110) // permission denied
        {
            _logger.LogError(ex, "SQL Server backup permission denied");
            return DatabaseBackupResult.Failed($"SQL Server backup failed: insufficient permissions. The database user needs the db_backupoperator or db_owner role.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SQL Server backup failed");
            return DatabaseBackupResult.Failed($"SQL Server backup failed: {ex.Message}");
        }
    }

    /// <summary>
    /// backupFilePath is passed to the server unchanged, so it must be a path the SQL Server
    /// machine can read, not a client path.
    /// </summary>
    public async Task<DatabaseBackupResult> RestoreBackupAsync(
        string connectionIdentifier,
        string backupFilePath,
        CancellationToken ct = default)
    {
        var dbName = GetDatabaseName(connectionIdentifier);
        if (string.IsNullOrEmpty(dbName))
        {
            return DatabaseBackupResult.Failed("Could not determine database name from connection string.");
        }

        var masterConnString = ReplaceDatabaseInConnectionString(connectionIdentifier, "master");

        try
        {
            await using var connection = new SqlConnection(masterConnString);
            await connection.OpenAsync(ct);

            // Set database to single user mode so RESTORE can proceed
            try
            {
                var singleUserCmd = $"ALTER DATABASE [{dbName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
                await using var setSingleCmd = new SqlCommand(singleUserCmd, connection);
                setSingleCmd.CommandTimeout = 30;
                await setSingleCmd.ExecuteNonQueryAsync(ct);
                _logger.LogInformation("Set {DbName} to SINGLE_USER mode", dbName);
            }
            catch (SqlException ex)
            {
                // Database may not exist yet or single-user mode may not be supported
                _logger.LogWarning(ex, "Could not set SINGLE_USER mode (database may not exist yet), proceeding with restore");
            }

            try
            {
                var restoreCommand = $"RESTORE DATABASE [{dbName}] FROM DISK = @backupPath WITH REPLACE";

                await using var command = new SqlCommand(restoreCommand, connection);
                command.CommandTimeout = 0; // No timeout for potentially long restore operations
                command.Parameters.AddWithValue("@backupPath", backupFilePath);

                await command.ExecuteNonQueryAsync(ct);

                _logger.LogInformation("SQL Server database restored: {DbName}", dbName);
            }
            finally
            {
                // Always restore multi-user access, even if restore failed
                try
                {
                    var multiUserCmd = $"ALTER DATABASE [{dbName}] SET MULTI_USER";
                    await using var setMultiCmd = new SqlCommand(multiUserCmd, connection);
                    setMultiCmd.CommandTimeout = 30;
                    await setMultiCmd.ExecuteNonQueryAsync(ct);
                    _logger.LogInformation("Set {DbName} back to MULTI_USER mode", dbName);
                }
                catch (SqlException ex)
                {
                    _logger.LogWarning(ex, "Could not set MULTI_USER mode after restore");
                }
            }

            // Returns success without a path or size, since no new file is produced.
            return DatabaseBackupResult.Succeeded();
        }
        catch (SqlException ex) when (ex.Number == 262 || ex.Number == 3110) // permission denied
        {
            _logger.LogError(ex, "SQL Server restore permission denied");
            return DatabaseBackupResult.Failed($"SQL Server restore failed: insufficient permissions. The database user needs the dbcreator server role or sysadmin role for RESTORE.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SQL Server restore failed");
            return DatabaseBackupResult.Failed($"SQL Server restore failed: {ex.Message}");
        }
    }

    public Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default)
    {
        // SQL Server supports hot backup natively, so no prerequisites needed
        return Task.FromResult(DatabaseBackupResult.Succeeded());
    }

    #region Helpers

    /// <summary>
    /// Returns null for an unparseable string, a missing catalog or a name containing ']'; callers
    /// treat null and empty alike as failure.
    /// </summary>
    private static string? GetDatabaseName(string connectionString)
    {
        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            var catalog = builder.InitialCatalog;

            // The database name is placed inside a bracketed identifier in the backup/restore T-SQL,
            // so a name containing ']' could escape the brackets and is rejected.
            if (!string.IsNullOrEmpty(catalog) && catalog.Contains(']'))
            {
                return null;
            }

            return catalog;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the SQL Server instance's default backup directory from the SQL Server itself.
    /// This is the directory that BACKUP DATABASE will actually write to on the server machine.
    /// </summary>
    private async Task<string?> GetServerDefaultBackupDirectoryAsync(SqlConnection connection, CancellationToken ct)
    {
        // First, try SERVERPROPERTY
        try
        {
            // SERVERPROPERTY returns NULL on servers that do not know the property, which falls
            // through to the registry read.
            await using var cmd = new SqlCommand(
                "SELECT CONVERT(nvarchar(512), SERVERPROPERTY('InstanceDefaultBackupPath'))",
                connection);
            var result = await cmd.ExecuteScalarAsync(ct);
            if (result is string path && !string.IsNullOrWhiteSpace(path))
            {
                // Trailing separators are trimmed so JoinServerPath adds exactly one, e.g.
                // "D:\Backup\" plus "x.bak" gives "D:\Backup\x.bak".
                return path.TrimEnd('\\', '/');
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "SERVERPROPERTY('InstanceDefaultBackupPath') unavailable, falling back to registry");
        }

        // Fallback: read the registry key that SQL Server uses for its default backup folder.
        try
        {
            // xp_instance_regread maps the key to the current named instance and usually requires
            // elevated rights, so failure here is expected and only logged.
            await using var cmd = new SqlCommand(
                "DECLARE @p nvarchar(512); EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', N'BackupDirectory', @p OUTPUT; SELECT @p",
                connection);
            var result = await cmd.ExecuteScalarAsync(ct);
            if (result is string path && !string.IsNullOrWhiteSpace(path))
            {
                return path.TrimEnd('\\', '/');
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "xp_instance_regread BackupDirectory unavailable");
        }

        return null;
    }

    /// <summary>
    /// Joins two path segments using the separator found in the server directory. Unlike Path.Combine,
    /// this does not depend on the client OS, whose separator may differ from the server's.
    /// </summary>
    private static string JoinServerPath(string directory, string fileName)
    {
        // A directory with no backslash is treated as a Linux server path, e.g.
        // "/var/opt/mssql/backup" gives "/var/opt/mssql/backup/x.bak".
        var separator = directory.Contains('\\') ? "\\" : "/";
        return directory + separator + fileName;
    }

    private static string ReplaceDatabaseInConnectionString(string connectionString, string newDatabase)
    {
        // All other settings, including credentials, are kept; only the catalog is swapped.
        var builder = new SqlConnectionStringBuilder(connectionString)
        {
            InitialCatalog = newDatabase
        };
        return builder.ToString();
    }

    #endregion
}
