/*
 * Creates, lists, restores, prunes and schedules database backups for whichever provider the
 * factory reports as active. For a local engine the provider writes a raw backup into a private
 * temp folder, which is zipped into the backup folder as "<db name>_<yyyy-MM-dd_HHmmss>.zip". A
 * restore unzips it, checks it, moves the live SQLite file and its -wal/-shm files aside to ".tmp"
 * names, lets the provider write the new file, then reopens it and either deletes or moves back
 * the ".tmp" files. A server-side provider writes its own backup, and that backup is tracked only
 * in the JSON ledger in the backup folder, which also holds descriptions for local zips. Most
 * public methods catch their own exceptions and report a failed result, false, zero or an empty
 * list instead.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Keeps no state of its own between calls beyond the injected services. The current database,
/// provider and open file are read afresh from the path provider, factory and file service on each
/// call.
/// </summary>
public class BackupService : IBackupService
{
    private readonly IFileManagementService _fileManagementService;
    private readonly IDatabasePasswordProvider _passwordProvider;
    private readonly IDatabaseProviderFactory _providerFactory;
    private readonly IDatabasePathProvider _pathProvider;
    private readonly ILogger<BackupService> _logger;
    /// <summary>
    /// Listing, retention and orphan cleanup only ever look at ".zip" files in the backup folder,
    /// so the ledger JSON file never matches this pattern.
    /// </summary>
    private const string BackupFilePattern = "*.zip";
    /// <summary>
    /// The ledger is keyed by backup file name. It holds descriptions and types for local zips, and
    /// for server-side backups also the server path, size and UTC creation time.
    /// </summary>
    private const string MetadataFileName = "backups-metadata.json";
    /// <summary>
    /// RmGetList returns this status when the process buffer passed to it is too small;
    /// GetLockingProcesses uses it to size a second call.
    /// </summary>
    private const int ERROR_MORE_DATA = 234;

    public BackupService(
        IFileManagementService fileManagementService,
        IDatabasePasswordProvider passwordProvider,
        IDatabaseProviderFactory providerFactory,
        IDatabasePathProvider pathProvider,
        ILogger<BackupService> logger)
    {
        _fileManagementService = fileManagementService;
        _passwordProvider = passwordProvider;
        _providerFactory = providerFactory;
        _pathProvider = pathProvider;
        _logger = logger;
    }

    /// <summary>
    /// Returns the final backup path on success, or a failed result carrying a message; any
    /// exception is logged and turned into a failure by the outer catch rather than thrown. The
    /// server-side branch returns before any temp folder is made, and the local branch always
    /// removes its temp folder in the inner finally.
    /// </summary>
    public async Task<BackupResult> CreateBackupAsync(string backupFolder)
    {
        try
        {
            // For SQLite this is the database file path (see the File.Exists check below). For
            // server providers it is parsed as a connection string by GetDatabaseDisplayName.
            var connectionId = _pathProvider.CurrentPath;
            if (string.IsNullOrEmpty(connectionId))
            {
                return BackupResult.Failed("No file is currently open");
            }

            var backupProvider = _providerFactory.GetBackupProvider(_providerFactory.ActiveProvider);

            // Prerequisites are checked before any folder is created, so a failed check leaves the
            // file system untouched.
            var prereq = await backupProvider.ValidateBackupPrerequisitesAsync();
            if (!prereq.Success)
            {
                return BackupResult.Failed(prereq.ErrorMessage);
            }

            // Only SQLite identifiers are file paths, so only they are checked for existence; a
            // server connection string would never pass File.Exists.
            if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite && !File.Exists(connectionId))
            {
                return BackupResult.Failed("Current database file not found");
            }

            // The folder is created even for server-side backups, because the ledger entry is
            // written into it.
            if (!Directory.Exists(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
            }

            var dbName = GetDatabaseDisplayName(connectionId);
            // Local time at one-second resolution. Two backups of the same database in the same
            // second get the same name, and the zip path then replaces the earlier file at the
            // File.Delete below.
            var dateTimeString = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");

            // Server-side backup: the database engine produces the backup file and a ledger
            // entry records it — no local zip.
            if (backupProvider.ProducesServerSideBackup)
            {
                // This name is handed to the provider as its target; the provider may report a
                // different actual path in BackupPath.
                var serverFileName = $"{dbName}_{dateTimeString}{backupProvider.BackupFileExtension}";
                var serverResult = await backupProvider.CreateBackupAsync(connectionId, serverFileName);
                if (!serverResult.Success)
                {
                    return BackupResult.Failed(serverResult.ErrorMessage);
                }

                // Falls back to the requested name when the provider gives no path. Only the
                // file-name part becomes the ledger key, so the key keeps the "<db name>_" prefix
                // that GetServerBackupsAsync filters on.
                var actualPath = serverResult.BackupPath ?? serverFileName;
                var serverBackupName = Path.GetFileName(actualPath);
                await UpsertServerBackupLedgerAsync(backupFolder, serverBackupName, actualPath, serverResult.BackupSizeBytes);

                _logger.LogInformation("SQL Server backup recorded: {Path} ({Size} bytes)", actualPath, serverResult.BackupSizeBytes);
                return BackupResult.Succeeded(actualPath);
            }

            var backupFileName = $"{dbName}_{dateTimeString}.zip";
            var backupFilePath = Path.Combine(backupFolder, backupFileName);

            // A fresh GUID folder per call keeps two backups running at once from writing to the
            // same temp file.
            var tempDir = Path.Combine(Path.GetTempPath(), $"renlara_backup_{Guid.NewGuid()}");
            Directory.CreateDirectory(tempDir);
            // The raw file is always named "backup" plus the provider's extension, and that name
            // becomes the single entry inside the zip.
            var tempBackupPath = Path.Combine(tempDir, $"backup{backupProvider.BackupFileExtension}");

            try
            {
                var backupResult = await backupProvider.CreateBackupAsync(connectionId, tempBackupPath);
                if (!backupResult.Success)
                {
                    return BackupResult.Failed(backupResult.ErrorMessage);
                }

                var tempFileInfo = new FileInfo(tempBackupPath);
                // A zero-byte backup is treated as a failure, and no zip is produced for it.
                if (tempFileInfo.Length == 0)
                {
                    _logger.LogError("Backup file is empty! Source: {Source}", dbName);
                    return BackupResult.Failed("Backup file is empty - source database may be corrupted");
                }

                _logger.LogInformation("Raw backup created: {Size} bytes", tempFileInfo.Length);

                // Waits up to five seconds until the raw file can be opened for reading with other
                // readers allowed. WaitForFileAccessAsync also returns true when the file does not
                // exist.
                if (!await WaitForFileAccessAsync(tempBackupPath, TimeSpan.FromSeconds(5)))
                {
                    _logger.LogError("Temp backup file is still locked after waiting");
                    return BackupResult.Failed("Could not access backup file - it may be locked by another process");
                }

                // ZipFile.Open in Create mode refuses to overwrite an existing file, so a
                // same-named zip from the same second is removed first.
                if (File.Exists(backupFilePath)) File.Delete(backupFilePath);

                // The synchronous compression runs on a pool thread so the caller's thread is not
                // held while the archive is written.
                await Task.Run(() =>
                {
                    using var archive = System.IO.Compression.ZipFile.Open(backupFilePath, ZipArchiveMode.Create);
                    archive.CreateEntryFromFile(tempBackupPath, Path.GetFileName(tempBackupPath), CompressionLevel.Optimal);
                });

                var backupInfo = new FileInfo(backupFilePath);
                _logger.LogInformation("Backup created successfully: {BackupPath} ({Size} bytes)",
                    backupFilePath, backupInfo.Length);

                return BackupResult.Succeeded(backupFilePath);
            }
            finally
            {
                // Runs on every exit from the inner block, including early failure returns. A
                // failed delete is swallowed so that it cannot replace the result already chosen.
                if (Directory.Exists(tempDir))
                {
                    try { Directory.Delete(tempDir, recursive: true); } catch { }
                }
            }
        }
        catch (Exception ex)
        {
            // The message returned to the caller is the exception message prefixed, so it never
            // carries a stack trace.
            _logger.LogError(ex, "Failed to create backup");
            return BackupResult.Failed($"Failed to create backup: {ex.Message}");
        }
    }

    /// <summary>
    /// The name is the file stem for SQLite and the catalog or database name for servers, with
    /// "renlara" when that cannot be parsed or is empty. Backup names and listing filters both
    /// start with this value followed by "_".
    /// </summary>
    private string GetDatabaseDisplayName(string connectionIdentifier)
    {
        // Uses the provider active now rather than one stored at backup time, so listing after a
        // provider switch parses the identifier under the new provider's rules.
        var active = _providerFactory.ActiveProvider;
        switch (active)
        {
            case DatabaseProvider.Sqlite:
                // For example "C:\data\books.db" gives "books". An empty identifier gives an empty
                // string here, not the fallback name.
                return Path.GetFileNameWithoutExtension(connectionIdentifier);
            case DatabaseProvider.SqlServer:
                try { var sb = new SqlConnectionStringBuilder(connectionIdentifier); return !string.IsNullOrEmpty(sb.InitialCatalog) ? sb.InitialCatalog : "renlara"; }
                catch { return "renlara"; }
            case DatabaseProvider.PostgreSql:
                try { var csb = new NpgsqlConnectionStringBuilder(connectionIdentifier); return !string.IsNullOrEmpty(csb.Database) ? csb.Database : "renlara"; }
                catch { return "renlara"; }
            default:
                return "renlara";
        }
    }

    /// <summary>
    /// The caller chooses the open mode, and the password is added only when the provider reports
    /// one. The verify and checkpoint helpers share this, so they open files exactly as the current
    /// session would.
    /// </summary>
    private string BuildConnectionString(string dataSource, SqliteOpenMode mode)
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dataSource,
            Mode = mode
        };

        if (_passwordProvider.HasPassword)
        {
            builder.Password = _passwordProvider.CurrentPassword!;
        }

        return builder.ToString();
    }

    /// <summary>
    /// Runs a TRUNCATE checkpoint and logs its single result row. It returns false only when an
    /// exception is thrown; a checkpoint blocked by other connections still returns true after a
    /// warning.
    /// </summary>
    private async Task<bool> CheckpointWalAsync(string databasePath)
    {
        try
        {
            var connectionString = BuildConnectionString(databasePath, SqliteOpenMode.ReadWrite);
            await using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync();

            await using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            await using var reader = await command.ExecuteReaderAsync();
            
            if (await reader.ReadAsync())
            {
                var busy = reader.GetInt32(0);
                var log = reader.GetInt32(1);
                var checkpointed = reader.GetInt32(2);
                
                if (busy > 0)
                {
                    _logger.LogWarning("WAL checkpoint: {Busy} pages could not be checkpointed (database busy)", busy);
                }
                else
                {
                    _logger.LogInformation("WAL checkpoint completed: {Log} log pages, {Checkpointed} checkpointed",
                        log, checkpointed);
                }
            }
            
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not checkpoint WAL before backup, will include WAL files");
            return false;
        }
    }

    /// <summary>
    /// Opens its own unpooled connection, checkpoints, switches the journal mode to DELETE, then
    /// closes. Each step logs and carries on if it fails, and a failure to open returns at once, so
    /// the method never throws a SqliteException to its caller.
    /// </summary>
    private async Task ForceCheckpointAndCloseAsync(string databasePath)
    {
        // Pooling is turned off so that closing this connection really releases its file handle
        // instead of parking it in a pool.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWrite,
            Pooling = false
        };

        if (_passwordProvider.HasPassword)
        {
            builder.Password = _passwordProvider.CurrentPassword!;
        }

        var connectionString = builder.ToString();
        
        await using var connection = new SqliteConnection(connectionString);
        try
        {
            await connection.OpenAsync();
        }
        catch (SqliteException ex)
        {
            _logger.LogWarning(ex, "Could not open database for checkpoint - likely still locked");
            return;
        }

        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            await cmd.ExecuteNonQueryAsync();
            _logger.LogDebug("WAL checkpoint completed");
        }
        catch (SqliteException ex)
        {
            _logger.LogWarning(ex, "WAL checkpoint failed");
        }

        try
        {
            await using var cmd = connection.CreateCommand();
            // Leaving WAL mode needs no other connections on the file. On success SQLite drops the
            // -wal and -shm files; when other connections exist it fails and is only logged.
            cmd.CommandText = "PRAGMA journal_mode=DELETE;";
            await cmd.ExecuteNonQueryAsync();
            _logger.LogDebug("Journal mode switched to DELETE");
        }
        catch (SqliteException ex)
        {
            _logger.LogWarning(ex, "Could not switch journal mode (database may have other connections)");
        }
        
        await connection.CloseAsync();
        
        // Clears any pool entry tied to this connection string after closing it.
        SqliteConnection.ClearPool(connection);
        
        _logger.LogInformation("WAL cleanup attempt completed");
    }

    /// <summary>
    /// Opens the file read-only with the current session's password and looks for the
    /// DatabaseSettings table as a marker of this application's schema. A file that cannot be
    /// opened or read with that password ends in the catch, and like a missing table returns false.
    /// </summary>
    private async Task<bool> VerifySqliteDatabaseAsync(string filePath)
    {
        try
        {
            var connectionString = BuildConnectionString(filePath, SqliteOpenMode.ReadOnly);
            await using var conn = new SqliteConnection(connectionString);
            await conn.OpenAsync();
            
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='DatabaseSettings';";
            var result = await cmd.ExecuteScalarAsync();
            
            // ExecuteScalar gives null when the query returns no row, which here means the table
            // is absent.
            if (result == null)
            {
                _logger.LogWarning("Database does not contain DatabaseSettings table");
                return false;
            }
            
            _logger.LogDebug("Database verification passed");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Database verification failed");
            return false;
        }
    }

    /// <summary>
    /// Uses the Windows Restart Manager to name the processes holding a file open, for use in error
    /// messages. Returns a comma-separated list of distinct names, or null on other systems, on any
    /// API or managed failure, or when nobody holds the file.
    /// </summary>
    private string? GetLockingProcesses(string filePath)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return null;
        }

        try
        {
            // Each call starts its own session under a new GUID key, and the finally block always
            // ends it.
            var rmSessionHandle = Guid.NewGuid().ToString();
            var errorCode = RmStartSession(out var sessionHandle, 0, rmSessionHandle);
            if (errorCode != 0)
            {
                return null;
            }

            try
            {
                var resources = new[] { filePath };
                errorCode = RmRegisterResources(sessionHandle, (uint)resources.Length, resources, 0, null, 0, null);
                if (errorCode != 0)
                {
                    return null;
                }

                uint processCountNeeded = 0, processCount = 0, rebootReasons = 0;
                // The first call passes no buffer and a count of zero, only to learn how many
                // entries are needed; with lockers present it returns ERROR_MORE_DATA.
                errorCode = RmGetList(sessionHandle, out processCountNeeded, ref processCount, null, ref rebootReasons);

                if (errorCode == ERROR_MORE_DATA && processCountNeeded > 0)
                {
                    // The second call gets a buffer of exactly the reported size. If more
                    // processes appear in between, it returns ERROR_MORE_DATA again and the method
                    // falls through to return null.
                    var processes = new RM_PROCESS_INFO[processCountNeeded];
                    processCount = processCountNeeded;
                    errorCode = RmGetList(sessionHandle, out processCountNeeded, ref processCount, processes, ref rebootReasons);

                    if (errorCode == 0 && processCount > 0)
                    {
                        var names = new List<string>();
                        foreach (var proc in processes.Take((int)processCount))
                        {
                            try
                            {
                                // The process may have exited since the list was taken. The catch
                                // then reports its id and the application name Restart Manager
                                // gave instead.
                                var p = Process.GetProcessById(proc.Process.dwProcessId);
                                var name = p.ProcessName;
                                // Marks the current process so a message can show that this
                                // application itself still holds the file.
                                if (p.Id == Environment.ProcessId)
                                {
                                    name += " (this application)";
                                }
                                names.Add(name);
                            }
                            catch
                            {
                                names.Add($"PID {proc.Process.dwProcessId} ({proc.strAppName})");
                            }
                        }
                        // Distinct merges entries with the same text, such as two instances of one
                        // program.
                        return string.Join(", ", names.Distinct());
                    }
                }
                else if (errorCode == 0 && processCountNeeded == 0)
                {
                    return null;
                }
            }
            finally
            {
                RmEndSession(sessionHandle);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not determine locking processes for {Path}", filePath);
        }

        return null;
    }

    /// <summary>
    /// Field order, the 256- and 64-character fixed string buffers and the Unicode charset must
    /// mirror the native structure, or every later field is read from the wrong offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct RM_PROCESS_INFO
    {
        public RM_UNIQUE_PROCESS Process;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strAppName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strServiceShortName;
        public int ApplicationType;
        public uint AppStatus;
        public uint TSSessionId;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRestartable;
    }

    /// <summary>
    /// Identifies a process by id plus start time, so a reused id can be told apart from the
    /// original process.
    /// </summary>
    private struct RM_UNIQUE_PROCESS
    {
        public int dwProcessId;
        public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }

    /// <summary>
    /// These imports exist only on Windows; GetLockingProcesses checks the platform before any of
    /// them is called.
    /// </summary>
    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmEndSession(uint pSessionHandle);

    [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFileNames,
        uint nApplications, RM_UNIQUE_PROCESS[]? rgApplications, uint nServices, string[]? rgsServiceNames);

    [DllImport("rstrtmgr.dll")]
    private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
        [In, Out] RM_PROCESS_INFO[]? rgAffectedApps, ref uint lpdwRebootReasons);

    /// <summary>
    /// Clears every SQLite pool, forces a full collection and waits for finalizers so undisposed
    /// connections release their handles, clears the pools again, then pauses 500 ms. Callers use
    /// it right before they need exclusive access to a database file.
    /// </summary>
    private async Task AggressiveSqliteConnectionCleanupAsync()
    {
        SqliteConnection.ClearAllPools();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        SqliteConnection.ClearAllPools();
        await Task.Delay(500);
    }

    /// <summary>
    /// Moves a file, retrying when the IOException carries the one HResult tested below. Between
    /// attempts it clears pools, collects garbage and waits 200 ms × attempt, giving pauses of 200,
    /// 400, 600 and 800 ms. Any other exception is thrown at once, and on the fifth attempt any
    /// IOException reaches the caller.
    /// </summary>
    private async Task<bool> TryMoveWithRetryAsync(string source, string dest)
    {
        // File.Move without overwrite throws when the destination exists, so a leftover
        // destination, such as an older ".tmp", is removed first.
        if (File.Exists(dest)) File.Delete(dest);
        
        for (int attempt = 1; attempt <= 5; attempt++)
        {
            try
            {
                File.Move(source, dest);
                return true;
            }
            catch (IOException ex) when (ex.HResult == -2147024864 && attempt < 5)
            {
                _logger.LogWarning("File move attempt {Attempt} failed, retrying...", attempt);
                SqliteConnection.ClearAllPools();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                await Task.Delay(200 * attempt);
            }
        }
        
        return false;
    }

    /// <summary>
    /// Polls every 100 ms until the file can be opened or the timeout ends, so five seconds allows
    /// about fifty tries. A missing file counts as accessible. Exceptions other than IOException,
    /// such as access denied, are not caught and reach the caller.
    /// </summary>
    private async Task<bool> WaitForFileAccessAsync(string filePath, TimeSpan timeout, bool requireWrite = false)
    {
        var deadline = DateTime.UtcNow + timeout;
        int retryCount = 0;
        
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                if (!File.Exists(filePath))
                    return true;
                    
                var access = requireWrite ? FileAccess.ReadWrite : FileAccess.Read;
                // With requireWrite the open asks for read-write with FileShare.None, so it
                // succeeds only once no other handle is open. Otherwise it succeeds once no other
                // handle is writing.
                var share = requireWrite ? FileShare.None : FileShare.Read;
                
                using var fs = new FileStream(filePath, FileMode.Open, access, share);
                
                _logger.LogDebug("File access obtained after {Retries} retries", retryCount);
                return true;
            }
            catch (IOException ex) when (ex.HResult == -2147024864)
            {
                // This branch and the general IOException branch below do the same thing, so every
                // IOException is retried until the deadline.
                retryCount++;
                await Task.Delay(100);
            }
            catch (IOException)
            {
                retryCount++;
                await Task.Delay(100);
            }
        }
        
        _logger.LogWarning("Timed out waiting for file access after {Retries} retries: {Path}", 
            retryCount, filePath);
        return false;
    }

    /// <summary>
    /// Deletes the restored database and journal files first, because TryMoveFile never overwrites.
    /// It then moves each ".tmp" copy back; a missing ".tmp" is simply skipped, and every failure
    /// is silently ignored.
    /// </summary>
    private void RollbackRestoredFiles(string dbPath, string tempDbPath, string walPath, string tempWalPath, string shmPath, string tempShmPath)
    {
        TryDeleteFile(dbPath);
        TryDeleteFile(walPath);
        TryDeleteFile(shmPath);
        
        TryMoveFile(tempDbPath, dbPath);
        TryMoveFile(tempWalPath, walPath);
        TryMoveFile(tempShmPath, shmPath);
    }

    /// <summary>
    /// Called only after a successful restore and reopen. Deletes whichever ".tmp" copies exist and
    /// logs the summary line even when none did.
    /// </summary>
    private void CleanupTempBackupFiles(string tempDbPath, string tempWalPath, string tempShmPath)
    {
        var paths = new[] { tempDbPath, tempWalPath, tempShmPath };
        
        foreach (var path in paths)
        {
            if (TryDeleteFile(path))
            {
                _logger.LogDebug("Cleaned up temp file: {TempPath}", path);
            }
        }
        
        _logger.LogInformation("Cleaned up temp backup files");
    }

    /// <summary>
    /// Returns false for an empty path, a missing file or any delete error, so callers can use it
    /// in rollback paths without it throwing.
    /// </summary>
    private static bool TryDeleteFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return false;
            
        try
        {
            File.Delete(path);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false when the source is missing or the move fails, including when the destination
    /// already exists, since File.Move is called without overwrite.
    /// </summary>
    private static bool TryMoveFile(string source, string dest)
    {
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest) || !File.Exists(source))
            return false;
            
        try
        {
            File.Move(source, dest);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Restores over the currently open database. SQLite is closed, its files are moved aside to
    /// ".tmp" names, the provider writes the new file, and the file is reopened. Each failure after
    /// the close puts the old files back and reopens the current path. Exceptions become a failed
    /// result at the outer catch.
    /// </summary>
    public async Task<BackupResult> RestoreBackupAsync(string backupFilePath)
    {
        string? tempExtractPath = null;

        try
        {
            // A server-side backup is the server path its ledger entry lists, not a local zip:
            // the engine restores it in place, as it wrote it.
            if (ActiveProviderIsServerSide())
            {
                // Passes the ledger's server path straight to the provider. No file check or
                // extraction happens here, since the path refers to the server's disk.
                var serverResult = await _providerFactory.GetBackupProvider(_providerFactory.ActiveProvider)
                    .RestoreBackupAsync(_pathProvider.CurrentPath!, backupFilePath);
                return serverResult.Success
                    ? BackupResult.Succeeded(_pathProvider.CurrentPath!)
                    : BackupResult.Failed(serverResult.ErrorMessage!);
            }

            if (!File.Exists(backupFilePath))
            {
                return BackupResult.Failed("Backup file not found");
            }

            var backupFileInfo = new FileInfo(backupFilePath);
            _logger.LogInformation("Starting restore from: {BackupPath} ({Size} bytes)",
                backupFilePath, backupFileInfo.Length);

            var connectionId = _pathProvider.CurrentPath;
            if (string.IsNullOrEmpty(connectionId))
            {
                return BackupResult.Failed("No file is currently open to restore to");
            }

            var backupProvider = _providerFactory.GetBackupProvider(_providerFactory.ActiveProvider);
            var isSqlite = _providerFactory.ActiveProvider == DatabaseProvider.Sqlite;

            // A new GUID-named extraction folder per call; the outer finally removes it on every
            // path, including the server-side return above where it stays null.
            tempExtractPath = Path.Combine(Path.GetTempPath(), $"renlara_restore_{Guid.NewGuid()}");
            Directory.CreateDirectory(tempExtractPath);
            _logger.LogDebug("Extracting to temp path: {TempPath}", tempExtractPath);

            string? tempBackupPath = null;

            try
            {
                // Directory.GetFiles below reads only the top level, so entries stored in
                // sub-folders of the archive are never picked.
                await Task.Run(() => ZipFile.ExtractToDirectory(backupFilePath, tempExtractPath));

                var extractedFiles = Directory.GetFiles(tempExtractPath);
                _logger.LogDebug("Extracted {Count} files: {Files}",
                    extractedFiles.Length, string.Join(", ", extractedFiles.Select(Path.GetFileName)));

                // Picks the first top-level file not ending in "-wal", "-shm" or ".json". For an
                // archive holding "backup.db" and "backup.db-wal" that is "backup.db".
                var extractedFile = extractedFiles.FirstOrDefault(f => !f.EndsWith("-wal") && !f.EndsWith("-shm") && !f.EndsWith(".json"));
                if (extractedFile == null)
                {
                    return BackupResult.Failed("No database backup file found in archive");
                }

                var extractedFileInfo = new FileInfo(extractedFile);
                _logger.LogInformation("Found backup in archive: {File} ({Size} bytes)",
                    extractedFileInfo.Name, extractedFileInfo.Length);

                if (extractedFileInfo.Length == 0)
                {
                    return BackupResult.Failed("Extracted backup file is empty - backup may be corrupted");
                }

                // Only SQLite files can be checked locally; other providers' backup formats go to
                // their provider unchecked.
                if (isSqlite && !await VerifySqliteDatabaseAsync(extractedFile))
                {
                    return BackupResult.Failed("Extracted file is not a valid OtterLedger SQLite database");
                }

                _logger.LogInformation("Closing current database for restore...");

                // A SQLite file must be closed before its files can be moved aside; a server
                // database stays connected, as its provider restores it in place and the file
                // service reopens only files. Every failure path after this point reopens
                // connectionId so the user is not left with nothing open.
                var closeResult = isSqlite
                    ? await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: false)
                    : FileOperationResult.Succeeded();
                if (!closeResult.Success)
                {
                    return BackupResult.Failed($"Failed to close current file: {closeResult.ErrorMessage}");
                }

                // Run right after closing so pooled or unfinalized connections from the closed
                // session release the file before the wait below.
                if (isSqlite)
                {
                    await AggressiveSqliteConnectionCleanupAsync();
                }

                if (isSqlite)
                {
                    _logger.LogInformation("Waiting for database file to be released...");
                    // First waits up to 10 s for exclusive access, then cleans up again and waits
                    // up to 5 more seconds before giving up. The whole wait can take about 16 s.
                    if (!await WaitForFileAccessAsync(connectionId, TimeSpan.FromSeconds(10), requireWrite: true))
                    {
                        await AggressiveSqliteConnectionCleanupAsync();
                        
                        if (!await WaitForFileAccessAsync(connectionId, TimeSpan.FromSeconds(5), requireWrite: true))
                        {
                            var lockingProcesses = GetLockingProcesses(connectionId);
                            var processDetail = !string.IsNullOrEmpty(lockingProcesses)
                                ? $" Locked by: {lockingProcesses}."
                                : "";

                            _logger.LogError("Database file is still locked.{ProcessDetail}", processDetail);
                            // Reopens the untouched database so the user is left with the file
                            // that was open before.
                            await _fileManagementService.OpenFileAsync(connectionId);
                            return BackupResult.Failed(
                                "Cannot restore: the database file is currently in use." + processDetail +
                                " Please close any other applications using this file and try again.");
                        }
                    }

                    var dbPath = connectionId;
                    // The live file is renamed beside itself with ".tmp", which every rollback and
                    // cleanup path below relies on.
                    tempBackupPath = dbPath + ".tmp";

                    // If the database file does not exist nothing is moved. The rollback paths
                    // then find no ".tmp" and simply skip it.
                    if (File.Exists(dbPath))
                    {
                        if (!await TryMoveWithRetryAsync(dbPath, tempBackupPath))
                        {
                            var lockingProcesses = GetLockingProcesses(dbPath);
                            var processDetail = !string.IsNullOrEmpty(lockingProcesses)
                                ? $" Locked by: {lockingProcesses}."
                                : "";

                            await _fileManagementService.OpenFileAsync(connectionId);
                            return BackupResult.Failed(
                                "Cannot restore: the database file is still in use." + processDetail);
                        }
                    }

                    try
                    {
                        // The old -wal and -shm files are moved aside too, so the restored file is
                        // not opened next to the previous database's journal files.
                        var walPath = connectionId + "-wal";
                        if (File.Exists(walPath))
                        {
                            var tempWalPath = walPath + ".tmp";
                            if (File.Exists(tempWalPath)) File.Delete(tempWalPath);
                            File.Move(walPath, tempWalPath);
                        }

                        var shmPath = connectionId + "-shm";
                        if (File.Exists(shmPath))
                        {
                            var tempShmPath = shmPath + ".tmp";
                            if (File.Exists(tempShmPath)) File.Delete(tempShmPath);
                            File.Move(shmPath, tempShmPath);
                        }
                    }
                    catch
                    {
                        // Puts the moved WAL and the main file back and reopens them. The rethrow
                        // reaches the outer catch, which reports a failed result.
                        TryMoveFile(connectionId + "-wal.tmp", connectionId + "-wal");
                        TryMoveFile(tempBackupPath, dbPath);
                        await _fileManagementService.OpenFileAsync(connectionId);
                        throw;
                    }
                }

                try
                {
                    // The provider writes the extracted file to the live path that has just been
                    // vacated.
                    var restoreResult = await backupProvider.RestoreBackupAsync(connectionId, extractedFile);
                    if (!restoreResult.Success)
                    {
                        if (isSqlite && tempBackupPath != null)
                        {
                            RollbackRestoredFiles(connectionId, tempBackupPath,
                                connectionId + "-wal", connectionId + "-wal.tmp",
                                connectionId + "-shm", connectionId + "-shm.tmp");
                        }
                        await _fileManagementService.OpenFileAsync(connectionId);
                        return BackupResult.Failed(restoreResult.ErrorMessage);
                    }

                    _logger.LogInformation("Opening restored database...");
                    // Opening the restored file is the final check for SQLite. Server providers
                    // were never closed, so nothing is reopened for them.
                    var openResult = isSqlite
                        ? await _fileManagementService.OpenFileAsync(connectionId)
                        : FileOperationResult.Succeeded();
                    if (!openResult.Success)
                    {
                        _logger.LogWarning("Failed to open restored file, rolling back...");
                        if (isSqlite && tempBackupPath != null)
                        {
                            RollbackRestoredFiles(connectionId, tempBackupPath,
                                connectionId + "-wal", connectionId + "-wal.tmp",
                                connectionId + "-shm", connectionId + "-shm.tmp");
                        }
                        await _fileManagementService.OpenFileAsync(connectionId);
                        return BackupResult.Failed($"Failed to open restored file: {openResult.ErrorMessage}");
                    }

                    // Success: the ".tmp" copies of the old files are now discarded.
                    if (isSqlite && tempBackupPath != null)
                    {
                        CleanupTempBackupFiles(tempBackupPath,
                            connectionId + "-wal.tmp",
                            connectionId + "-shm.tmp");
                    }

                    _logger.LogInformation("Backup restored successfully from: {BackupPath}", backupFilePath);
                    return BackupResult.Succeeded(connectionId);
                }
                catch (Exception ex)
                {
                    // Reached when the provider or the file service throws rather than returning a
                    // failure. The files are rolled back, reopening is tried, and the wrapped
                    // exception becomes a failed result at the outer catch.
                    _logger.LogWarning("Restore failed, attempting rollback...");
                    
                    if (isSqlite && tempBackupPath != null)
                    {
                        RollbackRestoredFiles(connectionId, tempBackupPath,
                            connectionId + "-wal", connectionId + "-wal.tmp",
                            connectionId + "-shm", connectionId + "-shm.tmp");
                    }
                    
                    try
                    {
                        await _fileManagementService.OpenFileAsync(connectionId);
                    }
                    catch (Exception rollbackEx)
                    {
                        _logger.LogWarning(rollbackEx, "Rollback also failed!");
                    }
                    
                    throw new InvalidOperationException("Backup restore failed after rollback attempt", ex);
                }
            }
            finally
            {
                // Removes the extraction folder on every exit, including early returns and
                // rethrows.
                if (Directory.Exists(tempExtractPath))
                {
                    try { Directory.Delete(tempExtractPath, recursive: true); } catch { }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to restore backup");
            return BackupResult.Failed($"Failed to restore backup: {ex.Message}");
        }
    }

    /// <summary>
    /// Restores a zip to any path without closing or reopening the current file, and with no
    /// server-side branch, so backupFilePath must be a local zip. An existing SQLite destination is
    /// moved to ".tmp" names and is moved back if the restore fails. Exceptions become a failed
    /// result at the outer catch.
    /// </summary>
    public async Task<BackupResult> RestoreBackupToPathAsync(string backupFilePath, string destinationPath)
    {
        string? tempExtractPath = null;

        try
        {
            if (!File.Exists(backupFilePath))
            {
                return BackupResult.Failed("Backup file not found");
            }

            var backupFileInfo = new FileInfo(backupFilePath);
            _logger.LogInformation("Starting restore from: {BackupPath} ({Size} bytes) to {Destination}",
                backupFilePath, backupFileInfo.Length, destinationPath);

            var backupProvider = _providerFactory.GetBackupProvider(_providerFactory.ActiveProvider);
            var isSqlite = _providerFactory.ActiveProvider == DatabaseProvider.Sqlite;

            tempExtractPath = Path.Combine(Path.GetTempPath(), $"renlara_restore_{Guid.NewGuid()}");
            Directory.CreateDirectory(tempExtractPath);
            _logger.LogDebug("Extracting to temp path: {TempPath}", tempExtractPath);

            try
            {
                await Task.Run(() => ZipFile.ExtractToDirectory(backupFilePath, tempExtractPath));

                var extractedFiles = Directory.GetFiles(tempExtractPath);
                var extractedFile = extractedFiles.FirstOrDefault(f => !f.EndsWith("-wal") && !f.EndsWith("-shm") && !f.EndsWith(".json"));
                if (extractedFile == null)
                {
                    return BackupResult.Failed("No database file found in backup");
                }

                var extractedFileInfo = new FileInfo(extractedFile);
                _logger.LogInformation("Found database in backup: {File} ({Size} bytes)",
                    extractedFileInfo.Name, extractedFileInfo.Length);

                if (extractedFileInfo.Length == 0)
                {
                    return BackupResult.Failed("Extracted database file is empty - backup may be corrupted");
                }

                if (isSqlite && !await VerifySqliteDatabaseAsync(extractedFile))
                {
                    return BackupResult.Failed("Extracted file is not a valid SQLite database");
                }

                // Creates missing parent folders. A bare file name has no directory part and skips
                // this.
                var destDir = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                // Pools are cleared only when an existing destination must be moved; a new
                // destination has nothing holding it.
                if (isSqlite && File.Exists(destinationPath))
                {
                    _logger.LogInformation("Clearing connection pools for destination file...");
                    await AggressiveSqliteConnectionCleanupAsync();
                }

                var tempBackupPath = destinationPath + ".tmp";
                var destWalPath = destinationPath + "-wal";
                var destShmPath = destinationPath + "-shm";

                if (isSqlite && File.Exists(destinationPath))
                {
                    // A destination locked by this or another process fails here with the locking
                    // processes named when Windows can report them.
                    if (!await TryMoveWithRetryAsync(destinationPath, tempBackupPath))
                    {
                        var lockingProcesses = GetLockingProcesses(destinationPath);
                        var processDetail = !string.IsNullOrEmpty(lockingProcesses)
                            ? $" Locked by: {lockingProcesses}."
                            : "";

                        return BackupResult.Failed(
                            "Cannot restore: the destination file is currently in use." + processDetail +
                            " Please close any other applications using this file and try again.");
                    }

                    // No earlier .wal.tmp or .shm.tmp is removed here, so a leftover one makes
                    // File.Move throw. The moved files are put back before the outer handler
                    // reports that as a failure.
                    try
                    {
                        if (File.Exists(destWalPath))
                            File.Move(destWalPath, destWalPath + ".tmp");
                        if (File.Exists(destShmPath))
                            File.Move(destShmPath, destShmPath + ".tmp");
                    }
                    catch
                    {
                        TryMoveFile(destWalPath + ".tmp", destWalPath);
                        TryMoveFile(tempBackupPath, destinationPath);
                        throw;
                    }
                }

                try
                {
                    var restoreResult = await backupProvider.RestoreBackupAsync(destinationPath, extractedFile);
                    if (!restoreResult.Success)
                    {
                        // On a reported failure the ".tmp" files are moved back; TryMoveFile skips
                        // any that were never created.
                        if (isSqlite)
                        {
                            TryMoveFile(tempBackupPath, destinationPath);
                            TryMoveFile(destWalPath + ".tmp", destWalPath);
                            TryMoveFile(destShmPath + ".tmp", destShmPath);
                        }
                        return BackupResult.Failed(restoreResult.ErrorMessage);
                    }

                    // Success: the old destination's ".tmp" copies are deleted; missing ones are
                    // skipped.
                    if (isSqlite)
                    {
                        TryDeleteFile(tempBackupPath);
                        TryDeleteFile(destWalPath + ".tmp");
                        TryDeleteFile(destShmPath + ".tmp");
                    }

                    _logger.LogInformation("Backup restored successfully to: {Path}", destinationPath);
                    return BackupResult.Succeeded(destinationPath);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Restore to path failed, attempting rollback...");
                    
                    if (isSqlite)
                    {
                        // Deletes whatever the provider wrote before moving the originals back,
                        // since TryMoveFile never overwrites.
                        TryDeleteFile(destinationPath);
                        TryMoveFile(tempBackupPath, destinationPath);
                        TryMoveFile(destWalPath + ".tmp", destWalPath);
                        TryMoveFile(destShmPath + ".tmp", destShmPath);
                    }
                    
                    throw new InvalidOperationException($"Backup restore to {destinationPath} failed after rollback attempt", ex);
                }
            }
            finally
            {
                if (Directory.Exists(tempExtractPath))
                {
                    try { Directory.Delete(tempExtractPath, recursive: true); } catch { }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to restore backup to path");
            return BackupResult.Failed($"Failed to restore backup: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns at most maxCount backups, newest first, each with its ledger description. Any
    /// exception is logged and the list built so far, possibly empty, is returned.
    /// </summary>
    public async Task<IReadOnlyList<BackupFileInfo>> GetBackupsAsync(string backupFolder, int maxCount = 10)
    {
        var backups = new List<BackupFileInfo>();

        try
        {
            // Server-side backups are not local zip files — the ledger records them instead.
            if (ActiveProviderIsServerSide())
            {
                return await GetServerBackupsAsync(backupFolder, maxCount);
            }

            if (!Directory.Exists(backupFolder))
            {
                return backups;
            }

            // The prefix comes from the file service's current file, whereas CreateBackupAsync
            // names files from the path provider's current path.
            var currentFilePath = _fileManagementService.CurrentFilePath;
            // Only zips whose names start with "<current database name>_", as CreateBackupAsync
            // names them, are listed. With no file open, every zip in the folder is listed.
            var dbPrefix = !string.IsNullOrEmpty(currentFilePath)
                ? GetDatabaseDisplayName(currentFilePath) + "_"
                : null;

            // Ordering uses the file-system creation time, not the timestamp in the name, so a
            // copied-in zip sorts by when it was copied.
            var backupFiles = Directory.GetFiles(backupFolder, BackupFilePattern)
                .Where(f => dbPrefix == null || Path.GetFileName(f).StartsWith(dbPrefix, StringComparison.OrdinalIgnoreCase))
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.CreationTime)
                .Take(maxCount);

            var metadata = await LoadBackupMetadataAsync(backupFolder);

            foreach (var file in backupFiles)
            {
                // A zip with no ledger entry gets a null description.
                metadata.TryGetValue(file.Name, out var entry);
                
                backups.Add(new BackupFileInfo(
                    FileName: file.Name,
                    FilePath: file.FullName,
                    CreatedDate: file.CreationTime,
                    FileSize: file.Length,
                    Description: entry?.Description
                ));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get backups from {BackupFolder}", backupFolder);
        }

        return backups;
    }

    /// <summary>
    /// Asks for a single backup, so this is the newest matching backup by creation time, or null
    /// when there is none.
    /// </summary>
    public async Task<BackupFileInfo?> GetLatestBackupAsync(string backupFolder)
    {
        var backups = await GetBackupsAsync(backupFolder, 1);
        return backups.FirstOrDefault();
    }

    /// <summary>
    /// Keeps the newest retentionCount backups of the current database and removes the rest. A
    /// count of zero or less removes all of them, since Skip returns the whole sequence. Returns
    /// how many files, or for server providers how many ledger entries, were removed.
    /// </summary>
    public async Task<int> CleanupOldBackupsAsync(string backupFolder, int retentionCount)
    {
        int deletedCount = 0;

        try
        {
            // Server-side backups have no local file to delete — prune the ledger entries
            // instead. The backup files on the server are left intact.
            if (ActiveProviderIsServerSide())
            {
                var serverBackups = await GetServerBackupsAsync(backupFolder, int.MaxValue);
                // For example, seven ledger entries with a retention of five prune the two oldest.
                var stale = serverBackups.Skip(retentionCount).ToList();
                if (stale.Count > 0)
                {
                    var metadata = await LoadBackupMetadataAsync(backupFolder);
                    foreach (var s in stale)
                        metadata.Remove(s.FileName);
                    var metadataPath = Path.Combine(backupFolder, MetadataFileName);
                    var json = System.Text.Json.JsonSerializer.Serialize(metadata, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                    await File.WriteAllTextAsync(metadataPath, json);
                    _logger.LogInformation("Pruned {Count} server backup(s) from the ledger (retention {Retention}). The .bak files remain on the server — configure server-side retention to remove them.", stale.Count, retentionCount);
                }
                return stale.Count;
            }

            if (!Directory.Exists(backupFolder)) return 0;

            var currentFilePath = _fileManagementService.CurrentFilePath;
            var dbPrefix = !string.IsNullOrEmpty(currentFilePath)
                ? GetDatabaseDisplayName(currentFilePath) + "_"
                : null;

            var backupFiles = Directory.GetFiles(backupFolder, BackupFilePattern)
                .Where(f => dbPrefix == null || Path.GetFileName(f).StartsWith(dbPrefix, StringComparison.OrdinalIgnoreCase))
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.CreationTime)
                .ToList();

            // For example, twelve matching zips with a retention of ten delete the two oldest by
            // creation time.
            var filesToDelete = backupFiles.Skip(retentionCount);

            foreach (var file in filesToDelete)
            {
                try
                {
                    file.Delete();
                    // Only deletions that succeed are counted; a failed one is logged and skipped.
                    deletedCount++;
                    _logger.LogInformation("Deleted old backup: {BackupPath}", file.FullName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to delete old backup: {BackupPath}", file.FullName);
                }
            }

            try
            {
                // This pass looks at every zip in the folder, not only the current database's. Any
                // ledger key without a matching zip is dropped, including entries written for
                // server-side backups.
                var existingFiles = Directory.GetFiles(backupFolder, BackupFilePattern)
                    .Select(Path.GetFileName)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                var metadata = await LoadBackupMetadataAsync(backupFolder);
                var orphanedKeys = metadata.Keys.Where(k => !existingFiles.Contains(k!)).ToList();

                foreach (var k in orphanedKeys)
                {
                    metadata.Remove(k);
                }

                // The ledger is rewritten only when something was removed.
                if (orphanedKeys.Count > 0)
                {
                    var metadataPath = Path.Combine(backupFolder, MetadataFileName);
                    var json = System.Text.Json.JsonSerializer.Serialize(metadata, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                    await File.WriteAllTextAsync(metadataPath, json);
                    _logger.LogInformation("Cleaned up {Count} orphaned metadata entries", orphanedKeys.Count);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to clean up orphaned backup metadata");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cleanup old backups");
        }

        return deletedCount;
    }

    /// <summary>
    /// Points to a fixed sub-folder of the user's roaming application-data folder. The folder is
    /// not created here; CreateBackupAsync creates it.
    /// </summary>
    public string GetDefaultBackupFolder()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "RenlaRa",
            "Backups");
    }

    /// <summary>
    /// Returns true only when a backup was created during this call, and false when none was due or
    /// creation failed. The newest backup's local creation time is compared with now: Daily needs
    /// at least 1 day, Weekly 7, Monthly 30, and any other value falls back to 1. For example, a
    /// Weekly setting 6.5 days after the last backup creates nothing.
    /// </summary>
    public async Task<bool> PerformAutoBackupIfNeededAsync(string backupFolder, BackupFrequency frequency)
    {
        try
        {
            var latestBackup = await GetLatestBackupAsync(backupFolder);

            if (latestBackup is null)
            {
                _logger.LogInformation("No existing backup found, creating automatic backup");
                var result = await CreateBackupAsync(backupFolder);
                if (result.Success && result.FilePath != null)
                {
                    var fileName = Path.GetFileName(result.FilePath);
                    // Tags the new backup as automatic. For a server-side backup the ledger entry
                    // written during creation keeps its path, size and time, because
                    // SaveBackupMetadataAsync preserves them.
                    await SaveBackupMetadataAsync(backupFolder, fileName, description: "Auto backup", type: "auto");
                }
                return result.Success;
            }

            var timeSinceLastBackup = DateTime.Now - latestBackup.CreatedDate;
            var needsBackup = frequency switch
            {
                BackupFrequency.Daily => timeSinceLastBackup.TotalDays >= 1,
                BackupFrequency.Weekly => timeSinceLastBackup.TotalDays >= 7,
                BackupFrequency.Monthly => timeSinceLastBackup.TotalDays >= 30,
                _ => timeSinceLastBackup.TotalDays >= 1
            };

            if (needsBackup)
            {
                _logger.LogInformation("Automatic backup needed (last backup: {LastBackup}, frequency: {Frequency})",
                    latestBackup.CreatedDate, frequency);
                var result = await CreateBackupAsync(backupFolder);
                if (result.Success && result.FilePath != null)
                {
                    var fileName = Path.GetFileName(result.FilePath);
                    await SaveBackupMetadataAsync(backupFolder, fileName, description: "Auto backup", type: "auto");
                }
                return result.Success;
            }

            _logger.LogDebug("Automatic backup not needed (last backup: {LastBackup})",
                latestBackup.CreatedDate);
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to perform automatic backup");
            return false;
        }
    }

    /// <summary>
    /// Deletes a local zip and its ledger entry. A path that does not exist on this machine, such
    /// as a server-side backup path, returns false.
    /// </summary>
    public async Task<bool> DeleteBackupAsync(string backupFilePath)
    {
        try
        {
            if (!File.Exists(backupFilePath))
            {
                _logger.LogWarning("Backup file not found: {BackupPath}", backupFilePath);
                return false;
            }

            var fileName = Path.GetFileName(backupFilePath);
            var folder = Path.GetDirectoryName(backupFilePath);

            // The ledger entry is removed before the file, so a file delete that then throws
            // leaves the zip with no entry and returns false.
            await RemoveBackupMetadataAsync(folder!, fileName);
            File.Delete(backupFilePath);
            _logger.LogInformation("Deleted backup: {BackupPath}", backupFilePath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete backup: {BackupPath}", backupFilePath);
            return false;
        }
    }

    /// <summary>
    /// Loads the whole ledger, replaces or adds this file's entry and writes the file back.
    /// Failures are logged only, so the caller never learns whether the description was saved.
    /// </summary>
    public async Task SaveBackupMetadataAsync(string backupFolder, string fileName, string? description, string type)
    {
        try
        {
            var metadata = await LoadBackupMetadataAsync(backupFolder);
            // Preserve the snapshot metadata recorded at backup time (server-side rows) —
            // only the description/type are replaced.
            metadata.TryGetValue(fileName, out var existing);
            metadata[fileName] = new BackupMetadataEntry(description, type, existing?.CreatedUtc, existing?.ServerPath, existing?.SizeBytes);

            var metadataPath = Path.Combine(backupFolder, MetadataFileName);
            var json = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(metadataPath, json);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to save backup metadata for {FileName}", fileName);
        }
    }

    /// <summary>
    /// Records a server-side backup in the ledger with the server path,
    /// file size, and UTC timestamp.
    /// </summary>
    private async Task UpsertServerBackupLedgerAsync(string backupFolder, string fileName, string serverPath, long? sizeBytes)
    {
        try
        {
            // Ensures the folder exists even when this is called without CreateBackupAsync having
            // created it.
            Directory.CreateDirectory(backupFolder);
            var metadata = await LoadBackupMetadataAsync(backupFolder);
            metadata.TryGetValue(fileName, out var existing);
            // Keeps any description and type already recorded, defaulting to an empty description
            // and "manual". The UTC time, path and size are overwritten on every call.
            metadata[fileName] = new BackupMetadataEntry(
                existing?.Description ?? string.Empty,
                existing?.Type ?? "manual",
                DateTime.UtcNow,
                serverPath,
                sizeBytes);

            var metadataPath = Path.Combine(backupFolder, MetadataFileName);
            var json = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(metadataPath, json);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to record server backup ledger entry for {FileName}", fileName);
        }
    }

    /// <summary>
    /// Any exception from the factory is treated as "not server-side", so callers fall back to the
    /// local zip path.
    /// </summary>
    private bool ActiveProviderIsServerSide()
    {
        try
        {
            return _providerFactory.GetBackupProvider(_providerFactory.ActiveProvider).ProducesServerSideBackup;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Lists server-side backups from the ledger, filtered to the current database so backups
    /// of different databases sharing one backup folder are not offered for restore.
    /// </summary>
    private async Task<IReadOnlyList<BackupFileInfo>> GetServerBackupsAsync(string backupFolder, int maxCount)
    {
        var metadata = await LoadBackupMetadataAsync(backupFolder);
        // A catalog named "Sales" yields the prefix "Sales_", which is matched case-insensitively
        // against ledger keys. An identifier that cannot be parsed gives the fallback name, so a
        // prefix is always applied for server providers.
        var dbName = GetDatabaseDisplayName(_pathProvider.CurrentPath ?? string.Empty);
        var dbPrefix = string.IsNullOrEmpty(dbName) ? null : dbName + "_";
        // Only entries with a UTC time are server backups; description-only entries for local zips
        // lack one and are skipped. The path falls back to the key, and an unknown size is shown
        // as 0.
        return metadata
            .Where(kv => kv.Value.CreatedUtc.HasValue &&
                         (dbPrefix == null || kv.Key.StartsWith(dbPrefix, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(kv => kv.Value.CreatedUtc)
            .Take(maxCount)
            .Select(kv => new BackupFileInfo(
                FileName: kv.Key,
                FilePath: kv.Value.ServerPath ?? kv.Key,
                CreatedDate: kv.Value.CreatedUtc!.Value.ToLocalTime(),
                FileSize: kv.Value.SizeBytes ?? 0,
                Description: kv.Value.Description))
            .ToList();
    }

    /// <summary>
    /// Returns an empty dictionary when the file is missing, unreadable or not valid JSON, and when
    /// the JSON is the literal null. Every writer in this class loads through here and then
    /// rewrites the whole file, so an unreadable file is replaced by one holding only that writer's
    /// changes.
    /// </summary>
    public async Task<Dictionary<string, BackupMetadataEntry>> LoadBackupMetadataAsync(string backupFolder)
    {
        try
        {
            var metadataPath = Path.Combine(backupFolder, MetadataFileName);
            if (!File.Exists(metadataPath))
            {
                return new Dictionary<string, BackupMetadataEntry>();
            }

            var json = await File.ReadAllTextAsync(metadataPath);
            // The deserialized dictionary uses the default ordinal comparer, so key lookups here
            // are case-sensitive.
            return JsonSerializer.Deserialize<Dictionary<string, BackupMetadataEntry>>(json) ?? new();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load backup metadata from {BackupFolder}", backupFolder);
            return new Dictionary<string, BackupMetadataEntry>();
        }
    }

    /// <summary>
    /// Removes one ledger entry and rewrites the file only if the key was present; a missing key
    /// leaves the file untouched.
    /// </summary>
    public async Task RemoveBackupMetadataAsync(string backupFolder, string fileName)
    {
        try
        {
            var metadata = await LoadBackupMetadataAsync(backupFolder);
            var removed = metadata.Remove(fileName);

            if (removed)
            {
                var metadataPath = Path.Combine(backupFolder, MetadataFileName);
                var json = JsonSerializer.Serialize(metadata, new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(metadataPath, json);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to remove backup metadata for {FileName}", fileName);
        }
    }
}
