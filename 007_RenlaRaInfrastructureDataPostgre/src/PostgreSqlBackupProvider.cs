/*
 * Backs up and restores a PostgreSQL database by running pg_dump and pg_restore as child
 * processes. Both operations parse the connection string, turn it into tool flags through
 * ConnectionArguments, and hand them to RunAsync. RunAsync starts the tool, collects its error
 * output and waits for it to exit. A nonzero exit code, or any exception other than cancellation,
 * becomes a Failed result instead of propagating; cancellation kills the tool and is rethrown.
 * ValidateBackupPrerequisitesAsync uses the same runner with --version to check that both tools
 * can start.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Npgsql;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.PostgreSql;

/// <summary>
/// PostgreSQL backups with the server's own client tools: pg_dump writes a custom-format archive
/// on this machine, and pg_restore puts it back, replacing the objects it holds. Host, port, user,
/// password and database come from the connection string; the password goes to the tools through
/// PGPASSWORD, never on the command line.
/// </summary>
public class PostgreSqlBackupProvider : IDatabaseBackupProvider
{
    private readonly ILogger _logger;

    /// <summary>
    /// Extension given to the archives that CreateBackupAsync asks pg_dump to write in its custom
    /// format.
    /// </summary>
    public string BackupFileExtension => ".dump";

    public PostgreSqlBackupProvider(ILogger logger)
    {
        _logger = logger;
    }

    public async Task<DatabaseBackupResult> CreateBackupAsync(string connectionIdentifier, string destinationPath, CancellationToken ct = default)
    {
        try
        {
            var conn = new NpgsqlConnectionStringBuilder(connectionIdentifier);
            // --no-owner leaves ownership commands out of the archive, and the database name goes
            // last as pg_dump's positional argument. The password reaches the tool only through
            // the environment that RunAsync sets.
            var (exitCode, error) = await RunAsync("pg_dump",
                [.. ConnectionArguments(conn), "--format=custom", "--no-owner", "--file", destinationPath, conn.Database!],
                conn.Password, ct);
            if (exitCode != 0)
                return DatabaseBackupResult.Failed($"pg_dump failed: {error}");

            _logger.LogInformation("PostgreSQL database {Database} backed up to {Path}", conn.Database, destinationPath);
            // The reported size is read from the file pg_dump has just written, after a zero exit
            // code.
            return DatabaseBackupResult.Succeeded(destinationPath, new FileInfo(destinationPath).Length);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets cancellation reach the caller. Every other failure, such as a
            // malformed connection string or a tool that cannot start, is logged and returned as a
            // result.
            _logger.LogError(ex, "PostgreSQL backup failed");
            return DatabaseBackupResult.Failed($"PostgreSQL backup failed: {ex.Message}");
        }
    }

    public async Task<DatabaseBackupResult> RestoreBackupAsync(string connectionIdentifier, string backupFilePath, CancellationToken ct = default)
    {
        try
        {
            if (!File.Exists(backupFilePath))
                return DatabaseBackupResult.Failed("Backup file not found");

            var conn = new NpgsqlConnectionStringBuilder(connectionIdentifier);
            // Connections held by this process would keep the objects locked during the restore.
            NpgsqlConnection.ClearAllPools();
            // --clean with --if-exists drops each archived object before recreating it, without
            // failing when the object does not exist yet. --no-owner skips ownership changes, so
            // the archive restores under whichever user connects.
            var (exitCode, error) = await RunAsync("pg_restore",
                [.. ConnectionArguments(conn), "--clean", "--if-exists", "--no-owner", "--dbname", conn.Database!, backupFilePath],
                conn.Password, ct);
            if (exitCode != 0)
                return DatabaseBackupResult.Failed($"pg_restore failed: {error}");

            _logger.LogInformation("PostgreSQL database {Database} restored from {Path}", conn.Database, backupFilePath);
            return DatabaseBackupResult.Succeeded();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "PostgreSQL restore failed");
            return DatabaseBackupResult.Failed($"PostgreSQL restore failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Both tools must be runnable from PATH.
    /// </summary>
    public async Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default)
    {
        foreach (var tool in new[] { "pg_dump", "pg_restore" })
        {
            try
            {
                // No password is passed because --version does not connect. A tool missing from
                // PATH makes Process.Start throw, and the catch below turns that into "not found".
                var (exitCode, _) = await RunAsync(tool, ["--version"], null, ct);
                if (exitCode != 0)
                    return DatabaseBackupResult.Failed($"{tool} did not run.");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return DatabaseBackupResult.Failed($"{tool} was not found: {ex.Message}");
            }
        }
        return DatabaseBackupResult.Succeeded();
    }

    private static IEnumerable<string> ConnectionArguments(NpgsqlConnectionStringBuilder conn)
    {
        if (!string.IsNullOrEmpty(conn.Host))
            yield return "--host=" + conn.Host;
        // Port is always written, so a connection string without one still sends the builder's
        // default. Example: Host=db;Username=app yields --host=db, --port=5432, --username=app,
        // --no-password.
        yield return "--port=" + conn.Port;
        if (!string.IsNullOrEmpty(conn.Username))
            yield return "--username=" + conn.Username;
        // Stops the tools from prompting for a password, so a wrong or missing PGPASSWORD ends in
        // a nonzero exit instead of waiting for input.
        yield return "--no-password";
    }

    private static async Task<(int ExitCode, string Error)> RunAsync(string tool, IEnumerable<string> arguments, string? password, CancellationToken ct)
    {
        var start = new ProcessStartInfo(tool)
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        // Setting start.Environment affects only the child process, not this process's own
        // environment.
        if (password is not null)
            start.Environment["PGPASSWORD"] = password;

        using var process = Process.Start(start) ?? throw new InvalidOperationException($"{tool} could not be started.");
        // Both streams are drained while the tool runs, because with output redirected but unread,
        // a full pipe buffer could stall the tool before it exits. Standard output is read only to
        // be discarded.
        var error = process.StandardError.ReadToEndAsync(ct);
        _ = process.StandardOutput.ReadToEndAsync(ct);
        try
        {
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the tool and any children it started are killed before the exception
            // is rethrown, so no dump or restore keeps running.
            process.Kill(entireProcessTree: true);
            throw;
        }
        // The error text is awaited only after exit and trimmed; it becomes the message of a
        // Failed result when the exit code is nonzero.
        return (process.ExitCode, (await error).Trim());
    }
}
