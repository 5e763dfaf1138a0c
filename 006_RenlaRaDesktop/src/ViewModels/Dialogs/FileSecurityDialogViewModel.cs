/*
 * Runs a dialog that adds, changes or removes password encryption on the SQLite file that the
 * file-management service has open. Each command checks the entered passwords and closes the open
 * file without prompting. It then works on the file directly: a change rekeys the file in place,
 * while adding or removing protection copies the user tables and indexes into a new file, with or
 * without a key, and swaps it in behind a backup. Afterwards the password provider is updated, the
 * IsPasswordProtected flag in DatabaseSettings is written, and the result properties are set
 * before CloseAction closes the view. On failure the error is shown, and the file is reopened if
 * it had been closed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public partial class FileSecurityDialogViewModel : ObservableObject
{
    /// <summary>
    /// Holds the key the rest of the application uses to open the database. It is set after a
    /// successful add or change and cleared after a removal.
    /// </summary>
    private readonly IDatabasePasswordProvider _passwordProvider;
    /// <summary>
    /// Supplies the current file path, and closes or reopens that file around each file operation.
    /// </summary>
    private readonly IFileManagementService _fileManagementService;
    private readonly ILogger<FileSecurityDialogViewModel> _logger;

    public FileSecurityDialogViewModel(
        IDatabasePasswordProvider passwordProvider,
        IFileManagementService fileManagementService,
        ILogger<FileSecurityDialogViewModel> logger)
    {
        _passwordProvider = passwordProvider;
        _fileManagementService = fileManagementService;
        _logger = logger;
    }

    /// <summary>
    /// Chooses between the two flows. When true, the current password is required and ApplyAsync
    /// rekeys the file; when false, ApplyAsync encrypts a plain file. No command here changes it.
    /// </summary>
    [ObservableProperty]
    private bool _isCurrentlyEncrypted;

    /// <summary>
    /// Bound to the current-password box. Its change handler also refreshes ShowNewPasswordFields.
    /// </summary>
    [ObservableProperty]
    private string _currentPassword = string.Empty;

    [ObservableProperty]
    private string _newPassword = string.Empty;

    [ObservableProperty]
    private string _confirmPassword = string.Empty;

    /// <summary>
    /// Becomes null when empty or whitespace before it is used as ResultHint, so "   " yields null.
    /// </summary>
    [ObservableProperty]
    private string _passwordHint = string.Empty;

    [ObservableProperty]
    private bool _revealPassword;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Set together with ErrorMessage by SetError and ClearError.
    /// </summary>
    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>
    /// Stops ApplyAsync and RemovePasswordAsync from starting again while a file operation is
    /// running. Each operation resets it in its finally block.
    /// </summary>
    [ObservableProperty]
    private bool _isProcessing;

    /// <summary>
    /// Read by the caller after CloseAction runs. It is true only after a successful add, change or
    /// remove, and false after Cancel.
    /// </summary>
    public bool DialogResult { get; private set; }
    /// <summary>
    /// Holds the new key after an add or change, and null after a removal.
    /// </summary>
    public string? ResultPassword { get; private set; }
    public string? ResultHint { get; private set; }
    /// <summary>
    /// Assigned by the view. It is invoked on success and on Cancel, and null-checked, so the view
    /// model also works when it is unset.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// StatusText and ActionTitle read IsCurrentlyEncrypted each time they are fetched.
    /// </summary>
    public string StatusText =>
        IsCurrentlyEncrypted
            ? "This file is password protected."
            : "This file is not password protected.";

    public string ActionTitle =>
        IsCurrentlyEncrypted
            ? "Change or Remove Password"
            : "Add Password Protection";

    public bool ShowCurrentPasswordField => IsCurrentlyEncrypted;
    /// <summary>
    /// True for an unencrypted file, or for an encrypted one once any current password is typed.
    /// For an encrypted file, CurrentPassword "" hides the fields and "x" shows them.
    /// </summary>
    public bool ShowNewPasswordFields => !IsCurrentlyEncrypted || (!string.IsNullOrEmpty(CurrentPassword));
    public bool ShowRemoveButton => IsCurrentlyEncrypted;

    /// <summary>
    /// Raises the change for ShowNewPasswordFields by hand, because that property is computed from
    /// CurrentPassword. It also clears any shown error once the user edits the box.
    /// </summary>
    partial void OnCurrentPasswordChanged(string value)
    {
        OnPropertyChanged(nameof(ShowNewPasswordFields));
        ClearError();
    }

    /// <summary>
    /// Editing either new-password box clears the error, so a stale "Passwords do not match."
    /// disappears as soon as the user types.
    /// </summary>
    partial void OnNewPasswordChanged(string value)
    {
        ClearError();
    }

    partial void OnConfirmPasswordChanged(string value)
    {
        ClearError();
    }

    /// <summary>
    /// Also runs through the password change handlers, including when ClearSensitiveFields empties
    /// the boxes.
    /// </summary>
    private void ClearError()
    {
        HasError = false;
        ErrorMessage = null;
    }

    private void SetError(string message)
    {
        ErrorMessage = message;
        HasError = true;
    }

    /// <summary>
    /// The toolkit exposes this as ApplyCommand. It checks the input in order, stops at the first
    /// failure and shows one message; only a fully valid form reaches a file operation.
    /// </summary>
    [RelayCommand]
    private async Task ApplyAsync()
    {
        // IsProcessing is set by the called operation, not here. A click while an operation runs
        // returns at once, but the checks themselves never block.
        if (IsProcessing) return;

        if (IsCurrentlyEncrypted)
        {
            if (string.IsNullOrEmpty(CurrentPassword))
            {
                SetError("Please enter your current password.");
                return;
            }

            // An empty new password is rejected even on the change path; removing protection goes
            // through the separate remove command.
            if (string.IsNullOrEmpty(NewPassword))
            {
                SetError("Please enter a new password.");
                return;
            }

            // Length counts UTF-16 code units: "abc1234" (7) fails and "abc12345" (8) passes.
            if (NewPassword.Length < 8)
            {
                SetError("Password must be at least 8 characters.");
                return;
            }

            // An ordinal comparison, so a difference in case or in trailing spaces counts as a
            // mismatch.
            if (NewPassword != ConfirmPassword)
            {
                SetError("Passwords do not match.");
                return;
            }

            // Here the current password is only checked for being non-empty; ChangePasswordAsync
            // tests it against the file.
            await ChangePasswordAsync();
        }
        else
        {
            // An unencrypted file has no current password, so only the new pair is checked.
            if (string.IsNullOrEmpty(NewPassword))
            {
                SetError("Please enter a password.");
                return;
            }

            if (NewPassword.Length < 8)
            {
                SetError("Password must be at least 8 characters.");
                return;
            }

            if (NewPassword != ConfirmPassword)
            {
                SetError("Passwords do not match.");
                return;
            }

            await AddPasswordAsync();
        }
    }

    /// <summary>
    /// The toolkit exposes this as RemovePasswordCommand. It needs only the current password and
    /// ignores the new-password fields.
    /// </summary>
    [RelayCommand]
    private async Task RemovePasswordAsync()
    {
        if (IsProcessing) return;

        if (string.IsNullOrEmpty(CurrentPassword))
        {
            SetError("Please enter your current password to remove protection.");
            return;
        }

        // Set before any await, so a repeated command sees it and returns.
        IsProcessing = true;
        StatusMessage = "Removing password protection...";

        string? filePath = null;
        // Records whether the open file was closed, so the failure path reopens it only in that
        // case. Errors before closing leave the file open and need no reopen.
        bool fileClosed = false;

        try
        {
            // Read when the command runs, so it reflects the file open at that moment.
            filePath = _fileManagementService.CurrentFilePath;
            if (string.IsNullOrEmpty(filePath))
            {
                SetError("No file is currently open.");
                return;
            }

            // Verify current password
            if (!VerifyPassword(filePath, CurrentPassword))
            {
                // VerifyPassword opens a separate read-only connection while the service still has
                // the file open. A false result leaves the file untouched and open.
                SetError("Current password is incorrect.");
                return;
            }

            _logger.LogInformation("[FileSecurity] Removing password protection from {FilePath}", filePath);

            // Close the current file
            await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: false);
            // Set right after closing, so any exception from here on triggers the reopen attempt.
            fileClosed = true;

            // DecryptDatabaseAsync runs through Task.Run, so its blocking file and database calls
            // stay off the UI thread. Task.Run unwraps the returned Task, so the decryption's
            // exceptions reach the catch below.
            _logger.LogDebug("[FileSecurity] File closed, starting decryption");

            // Remove protection by copying to a new unencrypted database
            await Task.Run(() => DecryptDatabaseAsync(filePath, CurrentPassword));

            // The provider is cleared only after the swap succeeds, so a failed decryption keeps
            // the old key available.
            _logger.LogInformation("[FileSecurity] Decryption completed successfully");

            // Clear password from provider
            _passwordProvider.ClearPassword();

            // Update the file metadata in the decrypted database
            await Task.Run(() => UpdateDatabaseSettingsAsync(filePath, false, null));

            // Don't reopen - file is no longer encrypted
            ResultPassword = null;
            // ClearSensitiveFields then fires the password change handlers, which clear any error
            // and recompute ShowNewPasswordFields.
            ResultHint = null;
            DialogResult = true;
            ClearSensitiveFields();
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[FileSecurity] Failed to remove password protection");
            // The exception's message is shown to the user unchanged.
            SetError($"Failed to remove password: {ex.Message}");

            // Try to reopen original file if something went wrong
            if (fileClosed && !string.IsNullOrEmpty(filePath))
            {
                // Reopens with the current password. A failed reopen is only logged, so the
                // original error stays on screen.
                _logger.LogInformation("[FileSecurity] Reopening original file after failure");
                try
                {
                    await _fileManagementService.OpenFileAsync(filePath, CurrentPassword);
                }
                catch (Exception reopenEx)
                {
                    _logger.LogWarning(reopenEx, "[FileSecurity] Failed to reopen file after decryption failure");
                }
            }
        }
        finally
        {
            IsProcessing = false;
            StatusMessage = null;
        }
    }

    /// <summary>
    /// Encrypts the open, unencrypted file under NewPassword once ApplyAsync has checked the input.
    /// It follows the same close, convert, update settings and close dialog order as
    /// RemovePasswordAsync, with the same failure handling.
    /// </summary>
    private async Task AddPasswordAsync()
    {
        IsProcessing = true;
        StatusMessage = "Adding password protection...";

        string? filePath = null;
        bool fileClosed = false;

        try
        {
            // An empty path means no file is open. Returning here skips the close, so there is
            // nothing to reopen.
            filePath = _fileManagementService.CurrentFilePath;
            if (string.IsNullOrEmpty(filePath))
            {
                SetError("No file is currently open.");
                return;
            }

            _logger.LogInformation("[FileSecurity] Adding password protection to {FilePath}", filePath);

            // Close the current file
            await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: false);
            fileClosed = true;

            _logger.LogDebug("[FileSecurity] File closed, starting encryption");

            // Encrypt the database by copying to a new encrypted database
            await Task.Run(() => EncryptDatabaseAsync(filePath, NewPassword));

            // The provider gets the new key before the settings update, which opens the now
            // encrypted file with that same key.
            _logger.LogInformation("[FileSecurity] Encryption completed successfully");

            // Update password provider
            _passwordProvider.SetPassword(NewPassword);

            // Update the file metadata in the encrypted database
            await Task.Run(() => UpdateDatabaseSettingsAsync(
                filePath,
                true,
                string.IsNullOrWhiteSpace(PasswordHint) ? null : PasswordHint,
                NewPassword));

            // ResultHint uses the same whitespace-to-null rule as the hint passed to the settings
            // update.
            ResultPassword = NewPassword;
            ResultHint = string.IsNullOrWhiteSpace(PasswordHint) ? null : PasswordHint;
            DialogResult = true;
            ClearSensitiveFields();
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[FileSecurity] Failed to add password protection");
            SetError($"Failed to add password: {ex.Message}");

            // Try to reopen original file if something went wrong
            if (fileClosed && !string.IsNullOrEmpty(filePath))
            {
                _logger.LogInformation("[FileSecurity] Reopening original file after failure");
                try
                {
                    // A failed encryption leaves or restores the plain file, so it is reopened
                    // with no password.
                    await _fileManagementService.OpenFileAsync(filePath, null);
                }
                catch (Exception reopenEx)
                {
                    _logger.LogWarning(reopenEx, "[FileSecurity] Failed to reopen file after encryption failure");
                }
            }
        }
        finally
        {
            IsProcessing = false;
            StatusMessage = null;
        }
    }

    /// <summary>
    /// Changes the key of an already encrypted file in place, instead of copying it, after checking
    /// the current password against the file.
    /// </summary>
    private async Task ChangePasswordAsync()
    {
        IsProcessing = true;
        StatusMessage = "Changing password...";

        string? filePath = null;
        bool fileClosed = false;

        try
        {
            filePath = _fileManagementService.CurrentFilePath;
            if (string.IsNullOrEmpty(filePath))
            {
                SetError("No file is currently open.");
                return;
            }

            // Verify current password
            if (!VerifyPassword(filePath, CurrentPassword))
            {
                SetError("Current password is incorrect.");
                return;
            }

            _logger.LogInformation("[FileSecurity] Changing password for {FilePath}", filePath);

            // Close the current file (release database connections before PRAGMA rekey)
            await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: false);
            fileClosed = true;

            _logger.LogDebug("[FileSecurity] File closed, starting rekey");

            // Change password using rekey
            await Task.Run(() => ExecuteRekeyAsync(filePath, CurrentPassword, NewPassword));

            // If the rekey throws, the provider keeps the old key and the catch reopens the file
            // with CurrentPassword.
            _logger.LogInformation("[FileSecurity] Password change completed successfully");

            // Update password provider
            _passwordProvider.SetPassword(NewPassword);

            // Update the file metadata in the database
            await Task.Run(() => UpdateDatabaseSettingsAsync(
                filePath,
                true,
                string.IsNullOrWhiteSpace(PasswordHint) ? null : PasswordHint,
                NewPassword));

            ResultPassword = NewPassword;
            ResultHint = string.IsNullOrWhiteSpace(PasswordHint) ? null : PasswordHint;
            DialogResult = true;
            ClearSensitiveFields();
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[FileSecurity] Failed to change password");
            SetError($"Failed to change password: {ex.Message}");

            // Try to reopen original file if something went wrong
            if (fileClosed && !string.IsNullOrEmpty(filePath))
            {
                _logger.LogInformation("[FileSecurity] Reopening original file after failure");
                try
                {
                    // Reopens with the old key, which matches the file when the rekey itself
                    // failed.
                    await _fileManagementService.OpenFileAsync(filePath, CurrentPassword);
                }
                catch (Exception reopenEx)
                {
                    _logger.LogWarning(reopenEx, "[FileSecurity] Failed to reopen file after rekey failure");
                }
            }
        }
        finally
        {
            IsProcessing = false;
            StatusMessage = null;
        }
    }

    /// <summary>
    /// Returns true when the file opens read-only with the given key and its schema table can be
    /// queried; any exception yields false. Reading sqlite_master makes a key that cannot decode
    /// the file fail here rather than later. It checks both the user's current password and the
    /// freshly written encrypted copy.
    /// </summary>
    private static bool VerifyPassword(string filePath, string password)
    {
        try
        {
            // ReadOnly mode makes a missing path fail instead of creating an empty file.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadOnly,
                Password = password
            };

            using var connection = new SqliteConnection(builder.ToString());
            connection.Open();

            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM sqlite_master;";
            cmd.ExecuteScalar();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a single-quoted SQL literal: it's becomes
    /// it''s.
    /// </summary>
    private static string EscapeSqlString(string value)
    {
        return value.Replace("'", "''");
    }

    private static async Task ExecuteRekeyAsync(string filePath, string currentPassword, string newPassword)
    {
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = filePath,
            Mode = SqliteOpenMode.ReadWrite,
            Password = currentPassword
        }.ToString();

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync();

        await using var cmd = connection.CreateCommand();
        var escapedPassword = EscapeSqlString(newPassword);
        cmd.CommandText = $"PRAGMA rekey = '{escapedPassword}';";
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Builds an encrypted copy beside the file, then swaps it in. The original moves to the backup
    /// name, the copy takes the original name, and the backup is deleted. For notes.db the names
    /// are notes.db.encrypting and notes.db.pre-encrypt.bak. The whole database is read into memory
    /// before the copy is written.
    /// </summary>
    private static async Task EncryptDatabaseAsync(string filePath, string newPassword)
    {
        var tempPath = filePath + ".encrypting";
        var backupPath = filePath + ".pre-encrypt.bak";

        try
        {
            // Ensure no connections are active
            SqliteConnection.ClearAllPools();

            // Cleanup any leftover files from previous failures
            CleanupStaleFile(tempPath);
            // A leftover temp file from an earlier failure would otherwise be written into. A
            // leftover backup would make the later move to backupPath throw, because File.Move
            // does not overwrite an existing file.
            CleanupStaleFile(backupPath);

            // Close any open connections and checkpoint WAL
            var checkpointConn = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
            // The checkpoint opens without a key, which matches the unencrypted source. TRUNCATE
            // folds the write-ahead log into the main file and empties it, so the read and the
            // move carry all committed changes and the -wal and -shm files can be deleted later.
            try
            {
                await checkpointConn.OpenAsync();
                using (var pragmaCmd = checkpointConn.CreateCommand())
                {
                    pragmaCmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                    await pragmaCmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }
            // Pooled connections can keep file handles open after disposal. Clearing the pools
            // after each connection lets the later deletes and moves go ahead.
            SqliteConnection.ClearAllPools();

            // Open original database (unencrypted)
            var sourceConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadOnly
            }.ToString();

            // Schemas, column names and rows are collected per table, keyed by table name, then
            // written in a second phase on a new connection.
            var tableSchemas = new List<string>();
            var indexSchemas = new List<string>();
            var tableData = new Dictionary<string, List<object?[]>>();
            var tableColumns = new Dictionary<string, List<string>>();

            // Read schema and data from source
            checkpointConn = new SqliteConnection(sourceConnectionString);
            try
            {
                await checkpointConn.OpenAsync();

                // Get table schemas
                using (var pragmaCmd = checkpointConn.CreateCommand())
                {
                    // Names starting with sqlite_ are internal tables that CREATE TABLE cannot
                    // make, so their DDL is not replayed. ORDER BY rowid recreates the tables in
                    // the order sqlite_master lists them.
                    pragmaCmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY rowid;";
                    using var schemaReader = await pragmaCmd.ExecuteReaderAsync();

                    var tableNames = new List<string>();
                    while (await schemaReader.ReadAsync())
                    {
                        tableNames.Add(schemaReader.GetString(0));
                        tableSchemas.Add(schemaReader.GetString(1));
                    }

                    // Get index schemas
                    using var indexCmd = checkpointConn.CreateCommand();
                    // Indexes with NULL sql are the automatic ones behind UNIQUE and PRIMARY KEY
                    // constraints; the replayed table DDL creates those again.
                    indexCmd.CommandText = "SELECT sql FROM sqlite_master WHERE type='index' AND sql IS NOT NULL;";
                    using var indexReader = await indexCmd.ExecuteReaderAsync();
                    while (await indexReader.ReadAsync())
                    {
                        indexSchemas.Add(indexReader.GetString(0));
                    }

                    // Get data for each table
                    foreach (var table in tableNames)
                    {
                        var rows = new List<object?[]>();
                        var cols = new List<string>();

                        using var dataCmd = checkpointConn.CreateCommand();
                        // The table name is quoted with any embedded double quotes doubled, so
                        // my"t becomes "my""t".
                        dataCmd.CommandText = $"SELECT * FROM \"{table.Replace("\"", "\"\"")}\";";
                        using var dataReader = await dataCmd.ExecuteReaderAsync();

                        // Column names come from the reader even for an empty table.
                        for (var c = 0; c < dataReader.FieldCount; c++)
                            cols.Add(dataReader.GetName(c));

                        while (await dataReader.ReadAsync())
                        {
                            // Each row keeps the values the reader returns. NULLs become null here
                            // and go back to DBNull.Value when bound.
                            var row = new object?[dataReader.FieldCount];
                            for (var c = 0; c < dataReader.FieldCount; c++)
                                row[c] = dataReader.IsDBNull(c) ? null : dataReader.GetValue(c);
                            rows.Add(row);
                        }

                        tableColumns[table] = cols;
                        tableData[table] = rows;
                    }
                }
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }

            SqliteConnection.ClearAllPools();

            // Create and populate encrypted database
            var destConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = tempPath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Password = newPassword
            }.ToString();

            checkpointConn = new SqliteConnection(destConnectionString);
            try
            {
                await checkpointConn.OpenAsync();

                // One transaction covers table creation, index creation and all inserts, so
                // nothing is committed to the temp file unless every step succeeds.
                using var txn = checkpointConn.BeginTransaction();

                // Disable foreign keys during restore to avoid FK violations on insert order
                using (var fkOffCmd = checkpointConn.CreateCommand())
                {
                    fkOffCmd.CommandText = "PRAGMA foreign_keys = OFF;";
                    fkOffCmd.ExecuteNonQuery();
                }

                // Create tables
                foreach (var schema in tableSchemas)
                {
                    using var createCmd = checkpointConn.CreateCommand();
                    // The DDL stored in sqlite_master has no terminating semicolon, so one is
                    // appended.
                    createCmd.CommandText = schema + ";";
                    createCmd.ExecuteNonQuery();
                }

                // Create indexes
                foreach (var schema in indexSchemas)
                {
                    // Indexes are created before the data, so each insert also fills them.
                    using var createCmd = checkpointConn.CreateCommand();
                    createCmd.CommandText = schema + ";";
                    createCmd.ExecuteNonQuery();
                }

                // Insert data
                foreach (var (table, rows) in tableData)
                {
                    var cols = tableColumns[table];
                    // A table with no rows still exists from its CREATE statement; only the insert
                    // is skipped.
                    if (rows.Count == 0) continue;

                    var colList = string.Join(", ", cols.Select(c => $"\"{c.Replace("\"", "\"\"")}\""));
                    // Parameters are named by position, so three columns give @p0, @p1, @p2, in
                    // the column order the reader returned.
                    var paramList = string.Join(", ", cols.Select((_, i) => $"@p{i}"));
                    var insertSql = $"INSERT INTO \"{table.Replace("\"", "\"\"")}\" ({colList}) VALUES ({paramList});";

                    using var insertCmd = checkpointConn.CreateCommand();
                    insertCmd.CommandText = insertSql;

                    // Configure one parameter per column
                    for (var i = 0; i < cols.Count; i++)
                    {
                        // Parameters are created once per table and only their values change per
                        // row, so one command serves all the table's rows.
                        insertCmd.Parameters.Add(new SqliteParameter($"@p{i}", DBNull.Value));
                    }

                    foreach (var row in rows)
                    {
                        // The row length equals the column count, because both come from the same
                        // reader's FieldCount.
                        for (var i = 0; i < row.Length; i++)
                        {
                            insertCmd.Parameters[i].Value = row[i] ?? DBNull.Value;
                        }
                        insertCmd.ExecuteNonQuery();
                    }
                }

                // Re-enable foreign keys before committing
                using (var fkOnCmd = checkpointConn.CreateCommand())
                {
                    fkOnCmd.CommandText = "PRAGMA foreign_keys = ON;";
                    fkOnCmd.ExecuteNonQuery();
                }

                // Commits before the connection is disposed; disposing an uncommitted transaction
                // rolls it back.
                txn.Commit();
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }

            SqliteConnection.ClearAllPools();
            await Task.Delay(100); // Allow file handles to be released

            // Verify encrypted database can be opened (using a fresh connection)
            if (!VerifyPassword(tempPath, newPassword))
            {
                // Thrown into the outer catch, which deletes the temp file while the original is
                // still in place.
                throw new InvalidOperationException("Encrypted database copy failed verification.");
            }

            // Ensure all connections are closed before file replacement
            SqliteConnection.ClearAllPools();

            // Delete WAL/SHM from original
            CleanupStaleFile(filePath + "-wal");
            // The original's side files are removed before it is moved, so they are not left
            // beside the new file under the same name.
            CleanupStaleFile(filePath + "-shm");

            // Replace original with encrypted (with retry for Windows file locking)
            await MoveFileWithRetry(filePath, backupPath);
            // If placing the copy fails after the original was moved aside, the backup is moved
            // back before the error propagates.
            try
            {
                await MoveFileWithRetry(tempPath, filePath);
                CleanupStaleFile(backupPath);
            }
            catch
            {
                if (!File.Exists(filePath) && File.Exists(backupPath))
                {
                    await MoveFileWithRetry(backupPath, filePath);
                }
                throw;
            }
        }
        catch
        {
            // Every failure ends here. The temp file is removed, and if the original name is free
            // while a backup exists, the backup is restored. The exception then reaches the
            // command's catch.
            CleanupStaleFile(tempPath);
            if (!File.Exists(filePath) && File.Exists(backupPath))
            {
                // Unlike MoveFileWithRetry, this restore makes a single attempt.
                File.Move(backupPath, filePath);
            }
            throw;
        }
    }

    /// <summary>
    /// Deletes a file, doing nothing if it is missing. On IOException it forces collection and
    /// finalization so undisposed SQLite objects release their handles, clears the pools and tries
    /// once more, ignoring a second failure. Other exceptions from the first attempt, such as
    /// UnauthorizedAccessException, propagate.
    /// </summary>
    private static void CleanupStaleFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (IOException)
        {
            // File still locked - try to release it first
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SqliteConnection.ClearAllPools();
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // Give up - leave the stale file
            }
        }
    }

    /// <summary>
    /// Retries File.Move on IOException with doubling delays, releasing pooled connections and
    /// finalizing objects between attempts. With the default of 5, failures on attempts 1 to 4 wait
    /// 200, 400, 800 and 1600 ms. The filter is false on the fifth attempt, so that IOException
    /// propagates; other exception types propagate at once.
    /// </summary>
    private static async Task MoveFileWithRetry(string source, string destination, int maxRetries = 5)
    {
        for (var i = 0; i < maxRetries; i++)
        {
            try
            {
                File.Move(source, destination);
                return;
            }
            catch (IOException) when (i < maxRetries - 1)
            {
                var delayMs = 200 * (1 << i); // 200, 400, 800, 1600 ms
                SqliteConnection.ClearAllPools();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                SqliteConnection.ClearAllPools();
                await Task.Delay(delayMs);
            }
        }
    }

    /// <summary>
    /// Works like EncryptDatabaseAsync in reverse. It reads the encrypted file with the current
    /// key, writes an unkeyed copy to filePath.decrypting and swaps it in behind
    /// filePath.pre-decrypt.bak. The checkpoint and reader connections carry the key; the
    /// destination and verification connections do not.
    /// </summary>
    private static async Task DecryptDatabaseAsync(string filePath, string currentPassword)
    {
        var tempPath = filePath + ".decrypting";
        var backupPath = filePath + ".pre-decrypt.bak";

        try
        {
            // Ensure no connections are active
            SqliteConnection.ClearAllPools();

            // Cleanup any leftover files from previous failures
            CleanupStaleFile(tempPath);
            CleanupStaleFile(backupPath);

            // Close any open connections and checkpoint WAL
            var checkpointConn = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadWrite,
                Password = currentPassword
            }.ToString());
            try
            {
                await checkpointConn.OpenAsync();
                using (var pragmaCmd = checkpointConn.CreateCommand())
                {
                    pragmaCmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
                    await pragmaCmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }
            SqliteConnection.ClearAllPools();

            // Open original database (encrypted)
            var sourceConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadOnly,
                Password = currentPassword
            }.ToString();

            var tableSchemas = new List<string>();
            var indexSchemas = new List<string>();
            var tableData = new Dictionary<string, List<object?[]>>();
            var tableColumns = new Dictionary<string, List<string>>();

            // Read schema and data from source
            checkpointConn = new SqliteConnection(sourceConnectionString);
            try
            {
                await checkpointConn.OpenAsync();

                // Get table schemas
                using (var pragmaCmd = checkpointConn.CreateCommand())
                {
                    pragmaCmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY rowid;";
                    using var schemaReader = await pragmaCmd.ExecuteReaderAsync();

                    var tableNames = new List<string>();
                    while (await schemaReader.ReadAsync())
                    {
                        tableNames.Add(schemaReader.GetString(0));
                        tableSchemas.Add(schemaReader.GetString(1));
                    }

                    // Get index schemas
                    using var indexCmd = checkpointConn.CreateCommand();
                    indexCmd.CommandText = "SELECT sql FROM sqlite_master WHERE type='index' AND sql IS NOT NULL;";
                    using var indexReader = await indexCmd.ExecuteReaderAsync();
                    while (await indexReader.ReadAsync())
                    {
                        indexSchemas.Add(indexReader.GetString(0));
                    }

                    // Get data for each table
                    foreach (var table in tableNames)
                    {
                        var rows = new List<object?[]>();
                        var cols = new List<string>();

                        using var dataCmd = checkpointConn.CreateCommand();
                        dataCmd.CommandText = $"SELECT * FROM \"{table.Replace("\"", "\"\"")}\";";
                        using var dataReader = await dataCmd.ExecuteReaderAsync();

                        for (var c = 0; c < dataReader.FieldCount; c++)
                            cols.Add(dataReader.GetName(c));

                        while (await dataReader.ReadAsync())
                        {
                            var row = new object?[dataReader.FieldCount];
                            for (var c = 0; c < dataReader.FieldCount; c++)
                                row[c] = dataReader.IsDBNull(c) ? null : dataReader.GetValue(c);
                            rows.Add(row);
                        }

                        tableColumns[table] = cols;
                        tableData[table] = rows;
                    }
                }
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }

            SqliteConnection.ClearAllPools();

            // Create and populate decrypted database
            var destConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = tempPath,
                Mode = SqliteOpenMode.ReadWriteCreate
            }.ToString();

            checkpointConn = new SqliteConnection(destConnectionString);
            try
            {
                await checkpointConn.OpenAsync();

                using var txn = checkpointConn.BeginTransaction();

                // Disable foreign keys during restore to avoid FK violations on insert order
                using (var fkOffCmd = checkpointConn.CreateCommand())
                {
                    fkOffCmd.CommandText = "PRAGMA foreign_keys = OFF;";
                    fkOffCmd.ExecuteNonQuery();
                }

                // Create tables
                foreach (var schema in tableSchemas)
                {
                    using var createCmd = checkpointConn.CreateCommand();
                    createCmd.CommandText = schema + ";";
                    createCmd.ExecuteNonQuery();
                }

                // Create indexes
                foreach (var schema in indexSchemas)
                {
                    using var createCmd = checkpointConn.CreateCommand();
                    createCmd.CommandText = schema + ";";
                    createCmd.ExecuteNonQuery();
                }

                // Insert data
                foreach (var (table, rows) in tableData)
                {
                    var cols = tableColumns[table];
                    if (rows.Count == 0) continue;

                    var colList = string.Join(", ", cols.Select(c => $"\"{c.Replace("\"", "\"\"")}\""));
                    var paramList = string.Join(", ", cols.Select((_, i) => $"@p{i}"));
                    var insertSql = $"INSERT INTO \"{table.Replace("\"", "\"\"")}\" ({colList}) VALUES ({paramList});";

                    using var insertCmd = checkpointConn.CreateCommand();
                    insertCmd.CommandText = insertSql;

                    // Configure one parameter per column
                    for (var i = 0; i < cols.Count; i++)
                    {
                        insertCmd.Parameters.Add(new SqliteParameter($"@p{i}", DBNull.Value));
                    }

                    foreach (var row in rows)
                    {
                        for (var i = 0; i < row.Length; i++)
                        {
                            insertCmd.Parameters[i].Value = row[i] ?? DBNull.Value;
                        }
                        insertCmd.ExecuteNonQuery();
                    }
                }

                // Re-enable foreign keys before committing
                using (var fkOnCmd = checkpointConn.CreateCommand())
                {
                    fkOnCmd.CommandText = "PRAGMA foreign_keys = ON;";
                    fkOnCmd.ExecuteNonQuery();
                }

                txn.Commit();
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }

            SqliteConnection.ClearAllPools();

            // Verify decrypted database is readable by opening a fresh connection
            checkpointConn = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = tempPath,
                Mode = SqliteOpenMode.ReadOnly
            }.ToString());
            // Opens the new file without a key and requires a non-zero count of sqlite_master
            // entries, so a copy with no tables or indexes is rejected.
            try
            {
                await checkpointConn.OpenAsync();
                using (var verifyCmd = checkpointConn.CreateCommand())
                {
                    verifyCmd.CommandText = "SELECT count(*) FROM sqlite_master;";
                    var count = Convert.ToInt32(await verifyCmd.ExecuteScalarAsync());
                    if (count == 0)
                        throw new InvalidOperationException("Decrypted database copy is empty");
                }
            }
            finally
            {
                await checkpointConn.DisposeAsync();
            }

            SqliteConnection.ClearAllPools();
            // Collection runs again after the finalizer wait, so objects freed by finalizers are
            // also reclaimed before the pools are cleared and the move is tried.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            SqliteConnection.ClearAllPools();
            await Task.Delay(100);

            // Delete WAL/SHM from original
            CleanupStaleFile(filePath + "-wal");
            CleanupStaleFile(filePath + "-shm");

            // Uses the same backup-and-replace sequence as EncryptDatabaseAsync.
            await MoveFileWithRetry(filePath, backupPath);
            try
            {
                await MoveFileWithRetry(tempPath, filePath);
                CleanupStaleFile(backupPath);
            }
            catch
            {
                if (!File.Exists(filePath) && File.Exists(backupPath))
                {
                    await MoveFileWithRetry(backupPath, filePath);
                }
                throw;
            }
        }
        catch
        {
            CleanupStaleFile(tempPath);
            if (!File.Exists(filePath) && File.Exists(backupPath))
            {
                File.Move(backupPath, filePath);
            }
            throw;
        }
    }

    /// <summary>
    /// Writes IsPasswordProtected into every row of DatabaseSettings when that table has such a
    /// column. A missing table or column makes it do nothing. The key is added only when non-empty,
    /// so after a removal the plain file is opened with none.
    /// </summary>
    private static async Task UpdateDatabaseSettingsAsync(string filePath, bool isPasswordProtected, string? passwordHint, string? currentDbPassword = null)
    {
        // Releases handles held by earlier connections before this one opens the replaced file.
        SqliteConnection.ClearAllPools();

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = filePath,
            Mode = SqliteOpenMode.ReadWrite
        };

        if (!string.IsNullOrEmpty(currentDbPassword))
        {
            builder.Password = currentDbPassword;
        }

        await using var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync();

        await using var schemaCmd = connection.CreateCommand();
        // table_info returns one row per column with the column name at index 1, and no rows for a
        // missing table.
        schemaCmd.CommandText = "PRAGMA table_info(DatabaseSettings);";
        var hasColumn = false;
        await using (var reader = await schemaCmd.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                if (reader.GetString(1) == "IsPasswordProtected")
                {
                    hasColumn = true;
                    break;
                }
            }
        }

        if (hasColumn)
        {
            await using var updateCmd = connection.CreateCommand();
            updateCmd.CommandText = "UPDATE DatabaseSettings SET IsPasswordProtected = @protected;";
            // Stored as 1 or 0, since SQLite has no boolean type.
            updateCmd.Parameters.AddWithValue("@protected", isPasswordProtected ? 1 : 0);
            await updateCmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// The toolkit exposes this as CancelCommand. It leaves the file untouched and sets
    /// DialogResult to false.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        ClearSensitiveFields();
        CloseAction?.Invoke();
    }

    /// <summary>
    /// Each assignment fires its change handler, so any error is cleared as well. PasswordHint is
    /// left as it is.
    /// </summary>
    private void ClearSensitiveFields()
    {
        CurrentPassword = string.Empty;
        NewPassword = string.Empty;
        ConfirmPassword = string.Empty;
    }
}
