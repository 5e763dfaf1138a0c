using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for managing RenlaRa database files.
/// Implements the file lifecycle: New, Open, Save As, Close.
/// Uses Clean Architecture dependency injection for database services.
/// </summary>
public class FileManagementService : IFileManagementService
{
    private readonly IAppSettingsService _appSettingsService;
    private readonly IDatabaseConnectionService _connectionService;
    private readonly IDatabaseInitializationService _initializationService;
    private readonly IDatabasePathProvider _databasePathProvider;
    private readonly IDatabaseProviderFactory _providerFactory;
    private readonly IDatabasePasswordProvider _passwordProvider;
    private readonly DatabaseLogSink _databaseLogSink;
    private string? _currentFilePath;
    private bool _hasUnsavedChanges;
    private bool _isImportInProgress;
    private bool _isNewlyCreated;

    /// <summary>
    /// Event raised when a file is successfully opened
    /// </summary>
    public event EventHandler<FileOpenedEventArgs>? FileOpened;

    /// <summary>
    /// Event raised when a file is closed
    /// </summary>
    public event EventHandler<EventArgs>? FileClosed;

    /// <summary>
    /// Event raised when the unsaved changes state changes
    /// </summary>
    public event EventHandler<EventArgs>? HasUnsavedChangesChanged;

    /// <summary>
    /// Event raised when the bulk-import state changes (started/completed).
    /// </summary>
    public event EventHandler<EventArgs>? ImportStateChanged;

    /// <summary>
    /// Creates a new instance of FileManagementService with injected dependencies.
    /// </summary>
    public FileManagementService(
        IAppSettingsService appSettingsService,
        IDatabaseConnectionService connectionService,
        IDatabaseInitializationService initializationService,
        IDatabasePathProvider databasePathProvider,
        IDatabaseProviderFactory providerFactory,
        IDatabasePasswordProvider passwordProvider,
        DatabaseLogSink databaseLogSink)
    {
        _appSettingsService = appSettingsService;
        _connectionService = connectionService;
        _initializationService = initializationService;
        _databasePathProvider = databasePathProvider;
        _providerFactory = providerFactory;
        _passwordProvider = passwordProvider;
        _databaseLogSink = databaseLogSink;

        // Subscribe to events from the default SQLite connection service.
        // Server-database close events are raised from CloseFileAsync.
        _connectionService.Connected += (_, e) =>
            FileOpened?.Invoke(this, new FileOpenedEventArgs(e.ConnectionIdentifier, e.Settings));
        // Only the SQLite service is subscribed here, so disconnects of server providers never
        // reach this handler; CloseFileAsync raises FileClosed for them itself.
        _connectionService.Disconnected += (_, _) => FileClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Whether a file/database is currently open
    /// </summary>
    public bool IsFileOpen => ActiveConnectionService.IsConnected;

    /// <summary>
    /// Whether the current file was just created and has no user data yet
    /// </summary>
    public bool IsNewlyCreated => _isNewlyCreated;

    /// <summary>
    /// Whether a server database (SQL Server or PostgreSQL) is currently open.
    /// </summary>
    public bool IsServerDatabaseOpen =>
        IsFileOpen && _providerFactory.ActiveProvider != Application.Common.Models.DatabaseProvider.Sqlite;

    /// <summary>
    /// Current database identifier (file path for SQLite, connection string for server)
    /// </summary>
    public string? CurrentFilePath => _currentFilePath;

    /// <summary>
    /// Display name of the current file, or null if none is open.
    /// For SQLite files: the filename without extension.
    /// For server databases: "Provider - Host / Database".
    /// </summary>
    public string? CurrentFileName
    {
        // The display name depends on both the stored identifier and the active provider, so it
        // must be read after ActiveProvider has been set for the open database.
        get
        {
            if (_currentFilePath is null) return null;

            var provider = _providerFactory.ActiveProvider;
            if (provider == Application.Common.Models.DatabaseProvider.Sqlite)
                return Path.GetFileNameWithoutExtension(_currentFilePath);

            // For server providers the stored identifier is the connection string, so a display
            // name is parsed out of it instead of being treated as a path.
            return BuildServerDisplayName(provider, _currentFilePath);
        }
    }

    /// <summary>
    /// Database settings for the current file
    /// </summary>
    public DatabaseSettings? CurrentDatabaseSettings => ActiveConnectionService.CurrentDatabaseSettings;

    /// <summary>
    /// Resolves the connection service for the currently active database provider.
    /// </summary>
    private IDatabaseConnectionService ActiveConnectionService =>
        _providerFactory.ActiveProvider != Application.Common.Models.DatabaseProvider.Sqlite
            ? _providerFactory.GetConnectionService(_providerFactory.ActiveProvider)
            : _connectionService;

    /// <summary>
    /// Builds a human-readable display name for a server database.
    /// Format: "<Provider> - <Host or Server> / <Database>"
    /// </summary>
    private static string BuildServerDisplayName(Application.Common.Models.DatabaseProvider provider, string connectionIdentifier)
    {
        // A provider without a case here, or a parse that throws, falls through and shows the raw
        // identifier.
        try
        {
            if (provider == Application.Common.Models.DatabaseProvider.SqlServer)
            {
                // The first key present wins. For example, "Data Source=db1;Server=db2" yields
                // "db2" because "Server" is checked first. A missing key becomes "?".
                var server = ExtractConnectionStringValue(connectionIdentifier, "Server")
                          ?? ExtractConnectionStringValue(connectionIdentifier, "Data Source") ?? "?";
                var db = ExtractConnectionStringValue(connectionIdentifier, "Database")
                       ?? ExtractConnectionStringValue(connectionIdentifier, "Initial Catalog") ?? "?";
                return $"SQL Server - {server} / {db}";
            }

            if (provider == Application.Common.Models.DatabaseProvider.PostgreSql)
            {
                // "Host" is tried before "Server", so a string with both shows the Host value.
                var host = ExtractConnectionStringValue(connectionIdentifier, "Host")
                        ?? ExtractConnectionStringValue(connectionIdentifier, "Server") ?? "?";
                var db = ExtractConnectionStringValue(connectionIdentifier, "Database") ?? "?";
                return $"PostgreSQL - {host} / {db}";
            }
        }
        catch
        {
            // Fall through to generic display
        }

        return connectionIdentifier;
    }

    /// <summary>
    /// Extracts a value from an ADO.NET-style connection string (split on ';' and '=').
    /// </summary>
    private static string? ExtractConnectionStringValue(string connectionString, string key)
    {
        // Splitting on ';' ignores quoting, so a value that contains ';' comes back cut short.
        // Empty segments, such as the one after a trailing ';', are dropped.
        var parts = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            // Only the first '=' splits key from value, so the value may itself contain '='. For
            // example, "Password=a=b" gives "a=b".
            var eqIdx = part.IndexOf('=');
            // A part with no '=' (-1) or with an empty key (0) is skipped rather than matched.
            if (eqIdx <= 0) continue;
            var k = part[..eqIdx].Trim();
            // Keys match case-insensitively and after trimming, so " database = x" matches
            // "Database" and returns "x".
            if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                return part[(eqIdx + 1)..].Trim();
        }
        return null;
    }

    /// <summary>
    /// Whether the current file has unsaved changes.
    /// </summary>
    public bool HasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        private set
        {
            // The event fires only on a real change, so repeated MarkAsModified calls raise it
            // once.
            if (_hasUnsavedChanges != value)
            {
                _hasUnsavedChanges = value;
                HasUnsavedChangesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Whether the application is currently loading initial data (e.g., bulk import occurring).
    /// When true, unsaved changes should not be tracked.
    /// </summary>
    public bool IsImportInProgress => _isImportInProgress;

    /// <summary>
    /// Sets the bulk-import flag. Raises ImportStateChanged only when the value actually changes.
    /// </summary>
    public void SetImportInProgress(bool inProgress)
    {
        // Setting the same value again raises no event, so nested or repeated calls do not trigger
        // extra refreshes in listeners.
        if (_isImportInProgress != inProgress)
        {
            _isImportInProgress = inProgress;
            ImportStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// File extension for RenlaRa databases
    /// </summary>
    public string FileExtension => ".oledger";

    /// <summary>
    /// File type filter for dialogs
    /// </summary>
    public string FileFilter => "OtterLedger Files (*.oledger)|*.oledger|All Files (*.*)|*.*";

    /// <summary>
    /// Creates a new database file at the specified path
    /// </summary>
    public async Task<FileOperationResult> CreateFileAsync(
        string filePath,
        string baseCurrency,
        string? displayName = null,
        bool isBusinessFile = false,
        string? businessName = null,
        bool isPasswordProtected = false,
        string? passwordHint = null)
    {
        // Failures are returned as FileOperationResult rather than thrown. The outer catch turns
        // any exception, including ones rethrown below, into a failed result.
        try
        {
            // Validate the path
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return FileOperationResult.Failed("File path cannot be empty");
            }

            // Ensure file has correct extension
            if (!filePath.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // The extension is appended before validation, so the existence check and the file
                // that gets created use the same name.
                filePath += FileExtension;
            }

            // Check if path is valid for a new file
            var validation = ValidateNewFilePath(filePath);
            if (!validation.IsValid)
            {
                // A path that already exists also fails here, because FileValidationResult.Exists
                // is not IsValid, so an existing ledger is never overwritten.
                return FileOperationResult.Failed(validation.ErrorMessage ?? "Invalid file path");
            }

            // Close any existing file and wait for the connection to be fully released
            // This ensures SQLite file handles are released before we try to create/access the new file
            if (IsFileOpen)
            {
                // Closing happens after validation, so an invalid path leaves the current file
                // open. Unsaved-change confirmation is skipped at this point.
                var closeResult = await CloseFileAsync(confirmUnsavedChanges: false);
                if (!closeResult.Success)
                {
                    return closeResult;
                }
            }

            // Ensure directory exists
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Normalize path for consistent handling across app restarts
            var normalizedPath = Path.GetFullPath(filePath);

            // Create database settings for new file
            var settings = new DatabaseSettings
            {
                BaseCurrency = baseCurrency,
                CreatedByVersion = GetApplicationVersion(),
                CreatedAt = DateTime.UtcNow,
                SchemaVersion = 1, // Initial schema version
                LastModifiedAt = DateTime.UtcNow,
                DisplayName = displayName ?? Path.GetFileNameWithoutExtension(filePath),
                HasBusinessData = isBusinessFile,
                BusinessName = businessName,
                IsPasswordProtected = isPasswordProtected
            };

            // The order is settings file, path provider, schema, then connection.
            // InitializeSchemaAsync locates the database through the path provider, so SetPath
            // must come before it.
            try
            {
                // Create and initialize database
                await _initializationService.CreateDatabaseSettingsAsync(normalizedPath, settings);

                // Set path in shared provider so data access can find the database
                _databasePathProvider.SetPath(normalizedPath);

                await _initializationService.InitializeSchemaAsync();

                // Update current file path
                _currentFilePath = normalizedPath;
                // The file counts as newly created until another file is opened or it is closed.
                _isNewlyCreated = true;

                // Establish the shared connection for data access
                var connectionResult = await _connectionService.ConnectAsync(normalizedPath);
                if (!connectionResult.Success)
                {
                    // On failure, all state set above is rolled back, so the service ends up with
                    // no file open rather than half-open.
                    _currentFilePath = null;
                    _isNewlyCreated = false;
                    _databasePathProvider.ClearPath();

                    // Clean up incomplete file on connection failure
                    if (File.Exists(normalizedPath))
                    {
                        // A connect failure removes the file just created, so a later retry with
                        // the same path does not hit the "already exists" check.
                        File.Delete(normalizedPath);
                    }

                    return FileOperationResult.Failed(connectionResult.ErrorMessage ?? "Failed to connect to new database");
                }

                // The flag is reset only after the connection succeeds. A fresh file starts with
                // no unsaved changes.
                HasUnsavedChanges = false;

                // Add to recent files
                await _appSettingsService.AddRecentFileAsync(normalizedPath, baseCurrency, isPasswordProtected, passwordHint);

                // Update last opened file
                await _appSettingsService.SetLastOpenedFileAsync(normalizedPath);

                return FileOperationResult.Succeeded();
            }
            catch
            {
                // Reset state on failure
                _currentFilePath = null;
                _databasePathProvider.ClearPath();
                _isNewlyCreated = false;

                // Clean up file on failure
                if (File.Exists(normalizedPath))
                {
                    // Deletion errors are swallowed so that the original exception, not the
                    // cleanup error, reaches the outer handler.
                    try { File.Delete(normalizedPath); } catch { }
                }
                throw;
            }
        }
        catch (Exception ex)
        {
            // Reset state on outer failure
            _isNewlyCreated = false;

            var errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                // The inner message is appended because SQLite and provider errors often carry the
                // useful detail one level down.
                errorMessage += $" ({ex.InnerException.Message})";
            }
            return FileOperationResult.Failed($"Failed to create file: {errorMessage}");
        }
    }

    /// <summary>
    /// Opens an existing RenlaRa database file
    /// </summary>
    public async Task<FileOperationResult> OpenFileAsync(string filePath, string? password = null)
    {
        // The flow mirrors CreateFileAsync, except that no file is created or deleted here. A
        // failure never removes the user's existing file.
        try
        {
            // Validate file exists
            if (!File.Exists(filePath))
            {
                return FileOperationResult.Failed("File not found");
            }

            // Close any existing file and wait for the connection to be fully released
            if (IsFileOpen)
            {
                // Unsaved changes are dropped without confirmation, so callers must ask the user
                // before calling this.
                var closeResult = await CloseFileAsync(confirmUnsavedChanges: false);
                if (!closeResult.Success)
                {
                    return closeResult;
                }
            }

            // Store the password for this database connection (if provided)
            if (!string.IsNullOrEmpty(password))
            {
                // The password must be set before InitializeSchemaAsync, which opens the encrypted
                // file. An empty password leaves any previously stored value in place.
                _passwordProvider.SetPassword(password);
            }

            // Normalize path for consistent handling
            var normalizedPath = Path.GetFullPath(filePath);

            // Set path in shared provider so data access can find the database
            _databasePathProvider.SetPath(normalizedPath);

            try
            {
                // Initialize schema (will handle empty databases)
                await _initializationService.InitializeSchemaAsync();

                // Update current file path
                _currentFilePath = normalizedPath;
                _isNewlyCreated = false;

                // Establish the shared connection for data access
                var connectionResult = await _connectionService.ConnectAsync(normalizedPath);
                if (!connectionResult.Success)
                {
                    _currentFilePath = null;
                    _databasePathProvider.ClearPath();
                    // The password is cleared only on a reported connect failure. The exception
                    // paths below do not clear it.
                    _passwordProvider.ClearPassword(); // Clear password on failure
                    return FileOperationResult.Failed(connectionResult.ErrorMessage ?? "Failed to open database");
                }

                HasUnsavedChanges = false;

                // Add to recent files
                var settings = connectionResult.Settings!;
                // No password hint is passed when reopening, unlike the create path.
                await _appSettingsService.AddRecentFileAsync(normalizedPath, settings.BaseCurrency, settings.IsPasswordProtected);

                // Update last opened file
                await _appSettingsService.SetLastOpenedFileAsync(normalizedPath);

                return FileOperationResult.Succeeded();
            }
            catch
            {
                // Reset state on failure
                _currentFilePath = null;
                _databasePathProvider.ClearPath();
                _isNewlyCreated = false;
                throw;
            }
        }
        catch (Exception ex)
        {
            // Reset state on outer failure
            _currentFilePath = null;
            _isNewlyCreated = false;

            // Ensure connection service doesn't think it's connected
            // This is important because SQLite creates empty DB objects that cause
            // "already has open database" errors if we don't clean up properly
            try
            {
                // This always targets the SQLite service, because server connections go through
                // ConnectToDatabaseAsync instead.
                await _connectionService.DisconnectAsync();
            }
            catch
            {
                // Ignore disconnect errors
            }

            // Check if this is an authentication failure (wrong password)
            // SQLite throws error code 26 "file is not a database" for encrypted files without/with wrong password
            if (IsAuthenticationException(ex))
            {
                // Authentication failures get their own result type so the caller can prompt for a
                // password instead of showing a generic error.
                return FileOperationResult.AuthenticationFailed();
            }

            var errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                errorMessage += $" ({ex.InnerException.Message})";
            }
            return FileOperationResult.Failed($"Failed to open file: {errorMessage}");
        }
    }

    /// <summary>
    /// Closes the currently open file
    /// </summary>
    public async Task<FileOperationResult> CloseFileAsync(bool confirmUnsavedChanges = true)
    {
        // Closing when nothing is open is a successful no-op.
        if (!IsFileOpen)
        {
            return FileOperationResult.Succeeded();
        }

        if (confirmUnsavedChanges && HasUnsavedChanges)
        {
            // Nothing is disconnected or cleared in this case. The caller must confirm and call
            // again with confirmUnsavedChanges false.
            return FileOperationResult.NeedsConfirmation();
        }

        try
        {
            // The provider is captured before the reset below, because afterwards it always reads
            // Sqlite.
            bool wasServerProvider = _providerFactory.ActiveProvider != Application.Common.Models.DatabaseProvider.Sqlite;

            // Disconnect the active connection service
            await ActiveConnectionService.DisconnectAsync();

            // Clear path from shared provider
            _databasePathProvider.ClearPath();

            // Reset to SQLite so future local-file operations use the correct provider
            _providerFactory.ActiveProvider = Application.Common.Models.DatabaseProvider.Sqlite;

            // Clear state
            _currentFilePath = null;
            _isNewlyCreated = false;
            HasUnsavedChanges = false;

            // Server-database disconnects don't route through
            // the default connection service, so we must fire FileClosed ourselves.
            if (wasServerProvider)
            {
                // The log sink is activated only for server databases, so it is deactivated only
                // on that branch.
                _databaseLogSink.Deactivate();
                FileClosed?.Invoke(this, EventArgs.Empty);
            }

            return FileOperationResult.Succeeded();
        }
        catch (Exception ex)
        {
            // If disconnect throws, path, provider and flags are left as they were.
            return FileOperationResult.Failed($"Failed to close file: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves the current file to a new location
    /// </summary>
    public async Task<FileOperationResult> SaveAsAsync(string newFilePath)
    {
        // Save As copies the database file, so it needs an open file with a path.
        if (!IsFileOpen || _currentFilePath == null)
        {
            return FileOperationResult.Failed("No file is currently open");
        }

        if (IsServerDatabaseOpen)
        {
            return FileOperationResult.Failed("Save As is only available for database files");
        }

        try
        {
            // Ensure file has correct extension
            if (!newFilePath.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // The extension is appended before validation, so an existing target with the
                // extension is reported as existing and never overwritten.
                newFilePath += FileExtension;
            }

            // Check if path is valid for a new file
            var validation = ValidateNewFilePath(newFilePath);
            if (!validation.IsValid)
            {
                return FileOperationResult.Failed(validation.ErrorMessage ?? "Invalid file path");
            }

            // Ensure directory exists
            var directory = Path.GetDirectoryName(newFilePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Close the current connection to release the file lock
            await _connectionService.DisconnectAsync();

            // The shared path provider keeps pointing at the original database.

            // Copy the file
            try
            {
                // overwrite is false, so a file created at the target after validation makes the
                // copy throw instead of replacing it.
                File.Copy(_currentFilePath, newFilePath, overwrite: false);

                // Reconnect to the original database
                await _connectionService.ConnectAsync(_currentFilePath);

                // Add the new file to recent files
                var settings = _connectionService.CurrentDatabaseSettings;
                if (settings != null)
                {
                    // The new file's recent entry reuses the original's currency and password
                    // flag, because it is a byte copy of the same database.
                    await _appSettingsService.AddRecentFileAsync(newFilePath, settings.BaseCurrency, settings.IsPasswordProtected);
                }

                return FileOperationResult.Succeeded();
            }
            catch
            {
                // Reconnect to original on failure
                await _connectionService.ConnectAsync(_currentFilePath);
                throw;
            }
        }
        catch (Exception ex)
        {
            return FileOperationResult.Failed($"Failed to save file: {ex.Message}");
        }
    }

    /// <summary>
    /// Marks the current file as having unsaved changes
    /// </summary>
    public void MarkAsModified()
    {
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// Clears the unsaved changes flag (simulating a save operation)
    /// </summary>
    public void ClearModifiedFlag()
    {
        // Only the flag is reset. No data is written here.
        HasUnsavedChanges = false;
    }

    /// <summary>
    /// Validates that a file path can be used to create a new database
    /// </summary>
    public FileValidationResult ValidateNewFilePath(string filePath)
    {
        // This method does not append the extension to its result; callers must add it themselves
        // as CreateFileAsync and SaveAsAsync do.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return FileValidationResult.Invalid("File path cannot be empty");
        }

        try
        {
            // Ensure file has correct extension
            var pathWithExtension = filePath;
            if (!pathWithExtension.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
            {
                pathWithExtension += FileExtension;
            }

            // Check for invalid characters
            var fullPath = Path.GetFullPath(pathWithExtension);
            var directory = Path.GetDirectoryName(fullPath);
            var fileName = Path.GetFileName(fullPath);

            var invalidChars = Path.GetInvalidFileNameChars();
            // Only the file-name part is checked. Directory segments are left to GetFullPath and
            // the ancestor walk below.
            if (fileName.Any(c => invalidChars.Contains(c)))
            {
                return FileValidationResult.Invalid("File name contains invalid characters");
            }

            // Check if file already exists
            if (File.Exists(fullPath))
            {
                // An existing file is reported separately from invalid, so callers can offer to
                // choose another name.
                return FileValidationResult.Exists();
            }

            // Check if directory exists or can be created
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                try
                {
                    // Walk up to the nearest existing ancestor directory
                    var parentDir = directory;
                    // A missing directory is acceptable if some ancestor exists, because
                    // CreateDirectory will build the rest. The loop ends at a null or empty
                    // parent.
                    while (!Directory.Exists(parentDir) && !string.IsNullOrEmpty(parentDir))
                    {
                        parentDir = Path.GetDirectoryName(parentDir);
                    }

                    if (string.IsNullOrEmpty(parentDir))
                    {
                        return FileValidationResult.Invalid("Invalid directory path");
                    }
                }
                catch
                {
                    return FileValidationResult.Invalid("Cannot access the specified directory");
                }
            }

            return FileValidationResult.Valid();
        }
        catch (Exception ex)
        {
            return FileValidationResult.Invalid($"Invalid file path: {ex.Message}");
        }
    }

    /// <summary>
    /// Creates a new database connection and initializes its schema.
    /// Supports both SQLite (file) and server providers (SQL Server, PostgreSQL).
    /// </summary>
    public async Task<FileOperationResult> CreateDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        string baseCurrency,
        string? displayName = null,
        bool isBusinessFile = false,
        string? businessName = null,
        CancellationToken ct = default)
    {
        // SQLite requests go to the file path flow. Only server providers use the code below.
        if (connectionInfo.Provider == DatabaseProvider.Sqlite)
        {
            return await CreateFileAsync(
                connectionInfo.FilePath, baseCurrency, displayName, isBusinessFile, businessName);
        }

        try
        {
            if (IsFileOpen)
            {
                var closeResult = await CloseFileAsync(confirmUnsavedChanges: false);
                if (!closeResult.Success) return closeResult;
            }

            // The identifier includes the password because it is used to connect. The form without
            // a password is what gets persisted as the last opened file.
            var connIdentifier = connectionInfo.BuildConnectionIdentifier(includeSecrets: true);

            // ActiveProvider is set before resolving services, so any later failure must reset it
            // to Sqlite. Both error paths below do so.
            _providerFactory.ActiveProvider = connectionInfo.Provider;
            var initService = _providerFactory.GetInitializationService(connectionInfo.Provider);
            var connectionService = _providerFactory.GetConnectionService(connectionInfo.Provider);

            // Unlike the SQLite path, IsPasswordProtected is not set for server databases, because
            // access is controlled by the server credentials.
            var settings = new DatabaseSettings
            {
                BaseCurrency = baseCurrency,
                CreatedByVersion = GetApplicationVersion(),
                CreatedAt = DateTime.UtcNow,
                SchemaVersion = 1,
                LastModifiedAt = DateTime.UtcNow,
                DisplayName = displayName ?? connectionInfo.DisplayName,
                HasBusinessData = isBusinessFile,
                BusinessName = businessName,
            };

            try
            {
                await initService.CreateDatabaseSettingsAsync(connIdentifier, settings, ct);
                // The path provider holds the full connection string for server databases, the
                // same value stored in _currentFilePath.
                _databasePathProvider.SetPath(connIdentifier);
                await initService.InitializeSchemaAsync(ct);

                _currentFilePath = connIdentifier;
                _isNewlyCreated = true;

                var connectionResult = await connectionService.ConnectAsync(connIdentifier, ct);
                if (!connectionResult.Success)
                {
                    _currentFilePath = null;
                    _isNewlyCreated = false;
                    _databasePathProvider.ClearPath();
                    // ActiveProvider is reset here, while the rethrow path below leaves that to
                    // the outer catch.
                    _providerFactory.ActiveProvider = DatabaseProvider.Sqlite;
                    return FileOperationResult.Failed(
                        connectionResult.ErrorMessage ?? "Failed to connect to new database");
                }

                // Begin capturing application logs into the new server database.
                _databaseLogSink.Activate(
                    _providerFactory.GetProviderConfiguration(connectionInfo.Provider),
                    connIdentifier);

                HasUnsavedChanges = false;
                // Passing true saves the password with the recent connection on create. The
                // connect method lets the caller choose instead.
                await _appSettingsService.AddRecentConnectionAsync(connectionInfo, baseCurrency, true);
                // The password-free identifier is stored, so the saved last-opened entry does not
                // contain the server password.
                await _appSettingsService.SetLastOpenedFileAsync(connectionInfo.BuildConnectionIdentifier(includeSecrets: false));
                return FileOperationResult.Succeeded();
            }
            catch
            {
                _currentFilePath = null;
                _databasePathProvider.ClearPath();
                _isNewlyCreated = false;
                throw;
            }
        }
        catch (Exception ex)
        {
            _isNewlyCreated = false;
            _providerFactory.ActiveProvider = DatabaseProvider.Sqlite;
            var msg = ex.Message;
            if (ex.InnerException != null) msg += $" ({ex.InnerException.Message})";
            return FileOperationResult.Failed($"Failed to create database: {msg}");
        }
    }

    /// <summary>
    /// Connects to an existing database via username/password (server providers)
    /// or by opening a file (SQLite).
    /// </summary>
    public async Task<FileOperationResult> ConnectToDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        bool savePassword = true,
        CancellationToken ct = default)
    {
        if (connectionInfo.Provider == DatabaseProvider.Sqlite)
        {
            // The password is not forwarded for SQLite, so an encrypted file opened through this
            // method relies on a password already set in the password provider.
            return await OpenFileAsync(connectionInfo.FilePath);
        }

        try
        {
            if (IsFileOpen)
            {
                var closeResult = await CloseFileAsync(confirmUnsavedChanges: false);
                if (!closeResult.Success) return closeResult;
            }

            var connIdentifier = connectionInfo.BuildConnectionIdentifier(includeSecrets: true);

            _providerFactory.ActiveProvider = connectionInfo.Provider;
            var initService = _providerFactory.GetInitializationService(connectionInfo.Provider);
            var connectionService = _providerFactory.GetConnectionService(connectionInfo.Provider);

            // The path must be set before InitializeSchemaAsync, which reads the target from the
            // path provider.
            _databasePathProvider.SetPath(connIdentifier);

            try
            {
                await initService.InitializeSchemaAsync(ct);

                _currentFilePath = connIdentifier;
                _isNewlyCreated = false;

                var connectionResult = await connectionService.ConnectAsync(connIdentifier, ct);
                if (!connectionResult.Success)
                {
                    _currentFilePath = null;
                    _databasePathProvider.ClearPath();
                    _providerFactory.ActiveProvider = DatabaseProvider.Sqlite;
                    return FileOperationResult.Failed(
                        connectionResult.ErrorMessage ?? "Failed to connect to database");
                }

                // Begin capturing application logs into the server database.
                _databaseLogSink.Activate(
                    _providerFactory.GetProviderConfiguration(connectionInfo.Provider),
                    connIdentifier);

                HasUnsavedChanges = false;
                var settings = connectionResult.Settings!;
                // savePassword controls only whether the recent-connection entry keeps the
                // password. The live connection always uses it.
                await _appSettingsService.AddRecentConnectionAsync(connectionInfo, settings.BaseCurrency, savePassword);
                await _appSettingsService.SetLastOpenedFileAsync(connectionInfo.BuildConnectionIdentifier(includeSecrets: false));
                return FileOperationResult.Succeeded();
            }
            catch
            {
                _currentFilePath = null;
                _databasePathProvider.ClearPath();
                _isNewlyCreated = false;
                throw;
            }
        }
        catch (Exception ex)
        {
            // _currentFilePath is also cleared here because the close above or early steps may
            // have failed after other state changed.
            _currentFilePath = null;
            _isNewlyCreated = false;
            _providerFactory.ActiveProvider = DatabaseProvider.Sqlite;
            var msg = ex.Message;
            if (ex.InnerException != null) msg += $" ({ex.InnerException.Message})";
            return FileOperationResult.Failed($"Failed to connect to database: {msg}");
        }
    }

    /// <summary>
    /// Gets the application version
    /// </summary>
    private static string GetApplicationVersion()
    {
        return "0.1.0";
    }

    /// <summary>
    /// Checks if a file is encrypted (requires a password to open).
    /// Attempts to open the file without a password and validates it.
    /// </summary>
    public async Task<bool> IsFileEncryptedAsync(string filePath)
    {
        try
        {
            // Try opening without a password
            var connStr = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = Microsoft.Data.Sqlite.SqliteOpenMode.ReadOnly
            }.ToString();

            var conn = new Microsoft.Data.Sqlite.SqliteConnection(connStr);
            try
            {
                await conn.OpenAsync();

                // SQLite creates connections lazily, so we need to execute a query to verify
                // if the file is actually encrypted (wrong password)
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
                // Opening alone may not read the file header, so a query is run to force SQLite to
                // read it. An encrypted file fails at this step.
                await cmd.ExecuteScalarAsync();

                return false; // Opened successfully without password
            }
            finally
            {
                // The connection is disposed before the catch handlers run, so the file is not
                // left locked after the probe.
                await conn.DisposeAsync();
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException)
        {
            // SqliteException with error code 26 (SQLITE_NOTADB) - file needs password
            // Any SQLite error when opening without a password means it's encrypted
            return true;
        }
        catch
        {
            // Other exceptions - assume not encrypted and let caller handle the error
            return false;
        }
    }

    /// <summary>
    /// Checks if an exception indicates authentication failure (wrong or missing password).
    /// </summary>
    private static bool IsAuthenticationException(Exception ex)
    {
        if (ex is Microsoft.Data.Sqlite.SqliteException sqliteEx)
        {
            // Error code 26 = SQLITE_NOTADB "File is not a database"
            // This is returned when trying to open an encrypted database without a password
            if (sqliteEx.SqliteErrorCode == 26)
                return true;
        }

        // Check inner exception
        if (ex.InnerException is Microsoft.Data.Sqlite.SqliteException innerSqliteEx)
        {
            if (innerSqliteEx.SqliteErrorCode == 26)
                return true;
        }

        // Check exception message patterns for other potential authentication failures
        var combinedMessage = ex.Message + ex.InnerException?.Message;
        return combinedMessage?.Contains("file is not a database", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Seeds initial categories for a newly created database.
    /// </summary>
    public async Task<FileOperationResult> SeedInitialCategoriesAsync(IEnumerable<CategorySeedInfo>? categories)
    {
        // Seeding uses the initialization service of the active provider.
        if (!IsFileOpen)
        {
            return FileOperationResult.Failed("No file is currently open");
        }

        try
        {
            var initService = _providerFactory.ActiveProvider != DatabaseProvider.Sqlite
                ? _providerFactory.GetInitializationService(_providerFactory.ActiveProvider)
                : _initializationService;
            await initService.SeedDefaultCategoriesAsync(categories);
            return FileOperationResult.Succeeded();
        }
        catch (Exception ex)
        {
            return FileOperationResult.Failed($"Failed to seed categories: {ex.Message}");
        }
    }
}
