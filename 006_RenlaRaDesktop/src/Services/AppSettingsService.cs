/*
 * Keeps one in-memory AppSettings object that is loaded from and saved to settings.json in a
 * per-OS app data folder, along with a most-recent-first list of opened local files and server
 * connections. The add, remove and clear methods change that list under a lock, trim it to the
 * maximum size, then write the whole object to disk through a temp file and raise SettingsChanged.
 * The property setters only raise the event, so a caller must call SaveAsync to persist those
 * changes. Server credentials go through an optional encryption service, and without one they are
 * stored as null. LoadAsync replaces the object only when the file parses, then drops entries
 * whose FileExists is false.
 */
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Settings service for managing application settings and recent databases/connections.
/// Supports both local file databases and remote server connections (PostgreSQL/SQL Server).
/// Stores settings in a JSON file in the app data folder.
/// </summary>
public class AppSettingsService : IAppSettingsService
{
    /// <summary>
    /// SaveAsync and LoadAsync use the same options, so the camelCase property names written to
    /// disk match what is read back.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly Microsoft.Extensions.Logging.ILogger<AppSettingsService> _logger;
    /// <summary>
    /// Optional. When it is null, EncryptCredential and DecryptCredential return null, so no
    /// username or password is stored for server connections.
    /// </summary>
    private readonly IApiKeyEncryptionService? _encryptionService;
    /// <summary>
    /// When set, GetAppDataFolder returns this folder unchanged, which moves settings.json to
    /// wherever the internal constructor points.
    /// </summary>
    private readonly string? _appDataFolderOverride;
    /// <summary>
    /// Starts out as defaults. LoadAsync replaces it wholesale rather than merging into it, so any
    /// field missing from the file takes the model's default.
    /// </summary>
    private AppSettings _settings = new();
    /// <summary>
    /// Taken around changes to RecentFiles in the add, remove, clear and cleanup methods. The JSON
    /// serialization in SaveAsync runs after the lock has been released.
    /// </summary>
    private readonly object _lock = new();

    public AppSettingsService(Microsoft.Extensions.Logging.ILogger<AppSettingsService> logger, IApiKeyEncryptionService? encryptionService = null)
    {
        _logger = logger;
        _encryptionService = encryptionService;
    }

    internal AppSettingsService(Microsoft.Extensions.Logging.ILogger<AppSettingsService> logger, string appDataFolderOverride, IApiKeyEncryptionService? encryptionService = null)
    {
        _logger = logger;
        _appDataFolderOverride = appDataFolderOverride;
        _encryptionService = encryptionService;
    }

    /// <summary>
    /// Event raised when settings change
    /// </summary>
    public event EventHandler<EventArgs>? SettingsChanged;

    public AppSettings Settings => _settings;

    /// <summary>
    /// AsReadOnly wraps the live list instead of copying it, so later adds and removals show
    /// through a reference a caller already holds.
    /// </summary>
    public IReadOnlyList<RecentFile> RecentFiles => _settings.RecentFiles.AsReadOnly();

    public string? LastOpenedFile => _settings.LastOpenedFile;

    public bool OpenLastFileOnStartup
    {
        get => _settings.OpenLastFileOnStartup;
        set
        {
            // Raises SettingsChanged only when the value actually changes. It does not save.
            if (_settings.OpenLastFileOnStartup != value)
            {
                _settings.OpenLastFileOnStartup = value;
                OnSettingsChanged();
            }
        }
    }

    public int MaxRecentFiles
    {
        get => _settings.MaxRecentFiles;
        set
        {
            if (_settings.MaxRecentFiles != value)
            {
                // Clamps the value to 1..50, so 0 becomes 1 and 80 becomes 50. The comparison
                // above uses the unclamped value, so setting 80 again while 50 is stored still
                // runs the clamp, the trim and the event. TrimRecentFiles then drops the oldest
                // entries straight away if the list is now too long.
                _settings.MaxRecentFiles = Math.Max(1, Math.Min(50, value));
                TrimRecentFiles();
                OnSettingsChanged();
            }
        }
    }

    public string DefaultFilePath
    {
        // When nothing is stored, this falls back to Documents/RenlaRa. The fallback is computed
        // on each read and is never written back to the settings.
        get => _settings.DefaultFilePath ?? GetDefaultDocumentsFolder();
        set
        {
            if (_settings.DefaultFilePath != value)
            {
                _settings.DefaultFilePath = value;
                OnSettingsChanged();
            }
        }
    }

    public async Task LoadAsync()
    {
        var settingsFile = GetSettingsFilePath();
        _logger.LogDebug("[Settings] Loading from: {Path}", settingsFile);

        try
        {
            // A missing file leaves the current in-memory settings as they are, which on first run
            // are the defaults.
            if (!File.Exists(settingsFile))
            {
                _logger.LogDebug("[Settings] Settings file does not exist, using defaults.");
                return;
            }

            await using var stream = new FileStream(settingsFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Yields null when the file holds the JSON literal null, which the else branch
            // handles.
            var settings = await JsonSerializer.DeserializeAsync<AppSettings>(stream, JsonOptions);

            if (settings != null)
            {
                _settings = settings;
                // Cleanup runs only after a successful load. It does not save, so the pruned list
                // reaches disk only on the next SaveAsync.
                await CleanupMissingFilesAsync();
                _logger.LogInformation("[Settings] Loaded settings with {Count} recent files.", _settings.RecentFiles.Count);
            }
            else
            {
                _logger.LogWarning("[Settings] Settings file deserialized to null, using defaults.");
            }
        }
        catch (Exception ex)
        {
            // Any failure, including malformed JSON, is logged and swallowed, and _settings keeps
            // whatever it held before the call.
            _logger.LogError(ex, "[Settings] Error loading settings.");
        }
    }

    public async Task SaveAsync()
    {
        var settingsFile = GetSettingsFilePath();
        _logger.LogDebug("[Settings] Saving to: {Path}", settingsFile);

        try
        {
            var directory = Path.GetDirectoryName(settingsFile);
            // Creates the app data folder the first time settings are saved.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                _logger.LogDebug("[Settings] Creating settings directory: {Path}", directory);
                Directory.CreateDirectory(directory);
            }

            // Writes the full JSON to a sibling .tmp file and then moves it over settings.json. A
            // write that fails partway therefore leaves the previous settings.json as it was.
            var tempFile = settingsFile + ".tmp";
            await using (var stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
            await using (var writer = new StreamWriter(stream))
            {
                await writer.WriteAsync(JsonSerializer.Serialize(_settings, JsonOptions));
                await writer.FlushAsync();
            }

            if (File.Exists(settingsFile))
            {
                // Overwrites the existing file in one Move call. The else branch handles a first
                // save, when there is no file to replace.
                File.Move(tempFile, settingsFile, overwrite: true);
            }
            else
            {
                File.Move(tempFile, settingsFile);
            }

            _logger.LogDebug("[Settings] Settings saved successfully.");
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so callers get no signal that the save failed.
            _logger.LogError(ex, "[Settings] Error saving settings.");
        }
    }

    public async Task AddRecentFileAsync(string filePath, string baseCurrency, bool isPasswordProtected = false, string? passwordHint = null)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // The full path lets relative and absolute forms of the same file match. The match below
        // is also case-insensitive.
        var normalizedPath = Path.GetFullPath(filePath);

        lock (_lock)
        {
            // Removes any existing entry before inserting at the front, so reopening a file moves
            // it to the top. For example, [A, B, C] becomes [B, A, C] when B is reopened.
            _settings.RecentFiles.RemoveAll(f =>
                string.Equals(f.FilePath, normalizedPath, StringComparison.OrdinalIgnoreCase));

            var recentFile = new RecentFile
            {
                FilePath = normalizedPath,
                DisplayName = Path.GetFileNameWithoutExtension(normalizedPath),
                LastOpened = DateTime.UtcNow,
                BaseCurrency = baseCurrency,
                IsPasswordProtected = isPasswordProtected,
                PasswordHint = passwordHint
            };

            _settings.RecentFiles.Insert(0, recentFile);
            // Trimming happens after the insert, so the new entry is kept and the oldest entry at
            // the end is dropped.
            TrimRecentFiles();
        }

        // Saving and raising the event happen after the lock is released, so event handlers are
        // not run while it is held.
        await SaveAsync();
        OnSettingsChanged();
    }

    public async Task AddRecentConnectionAsync(Application.Common.Models.DatabaseConnectionInfo connectionInfo, string baseCurrency, bool savePassword = true)
    {
        // SQLite connections are stored as plain file entries, so they share de-duplication with
        // files added through AddRecentFileAsync.
        if (connectionInfo.Provider == Application.Common.Models.DatabaseProvider.Sqlite)
        {
            await AddRecentFileAsync(connectionInfo.FilePath, baseCurrency, false, null);
            return;
        }

        lock (_lock)
        {
            // Matches an existing entry on provider, database name and server, with Server falling
            // back to Host and case ignored. This is the same server value stored below, so adding
            // a connection again replaces its old entry.
            _settings.RecentFiles.RemoveAll(f =>
                f.ProviderType == (int)connectionInfo.Provider &&
                string.Equals(f.DatabaseName, connectionInfo.DatabaseName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(f.ServerName, connectionInfo.Server ?? connectionInfo.Host, StringComparison.OrdinalIgnoreCase));

            // FilePath holds the connection identifier built with includeSecrets false, and
            // RemoveRecentFileAsync matches against it. The password is encrypted only when
            // savePassword is true. The username always goes through EncryptCredential, which
            // yields null when the value is empty or there is no encryption service.
            var recentFile = new RecentFile
            {
                FilePath = connectionInfo.BuildConnectionIdentifier(includeSecrets: false),
                DisplayName = connectionInfo.DisplayName,
                LastOpened = DateTime.UtcNow,
                BaseCurrency = baseCurrency,
                ProviderType = (int)connectionInfo.Provider,
                ServerName = connectionInfo.Server ?? connectionInfo.Host,
                DatabaseName = connectionInfo.DatabaseName,
                Host = connectionInfo.Host,
                Port = connectionInfo.Port,
                UseWindowsAuth = connectionInfo.UseWindowsAuth,
                EncryptedUsername = EncryptCredential(connectionInfo.Username),
                EncryptedPassword = savePassword ? EncryptCredential(connectionInfo.Password) : null
            };

            _settings.RecentFiles.Insert(0, recentFile);
            TrimRecentFiles();
        }

        await SaveAsync();
        OnSettingsChanged();
    }

    public async Task RemoveRecentFileAsync(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // Uses the same rule as the last-opened value: connection identifiers are kept as they are
        // and file paths are made absolute, so both kinds of entry can be matched.
        var normalizedPath = NormalizeLastOpenedIdentifier(filePath);

        lock (_lock)
        {
            // Compares only FilePath, so a server entry is removed only when it is given the same
            // identifier string that was stored.
            _settings.RecentFiles.RemoveAll(f =>
                string.Equals(f.FilePath, normalizedPath, StringComparison.OrdinalIgnoreCase));
        }

        await SaveAsync();
        OnSettingsChanged();
    }

    public async Task ClearRecentFilesAsync()
    {
        lock (_lock)
        {
            _settings.RecentFiles.Clear();
        }

        await SaveAsync();
        OnSettingsChanged();
    }

    public async Task SetLastOpenedFileAsync(string? filePath)
    {
        lock (_lock)
        {
            // A null or empty value passes through unchanged, which lets a caller clear the last
            // opened file.
            _settings.LastOpenedFile = NormalizeLastOpenedIdentifier(filePath);
        }

        await SaveAsync();
    }

    private static string? NormalizeLastOpenedIdentifier(string? identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return identifier;

        // A string containing both '=' and ';' is treated as a connection identifier and returned
        // as it is, because GetFullPath would turn it into a file path. For example,
        // "Host=x;Database=y" is kept, while "data/books.db" is resolved against the current
        // directory.
        if (identifier.Contains('=') && identifier.Contains(';'))
            return identifier;

        return Path.GetFullPath(identifier);
    }

    public Task CleanupMissingFilesAsync()
    {
        lock (_lock)
        {
            // Collects the entries first so that each one can be logged before they are removed.
            var toRemove = _settings.RecentFiles
                .Where(f => !f.FileExists)
                .ToList();

            foreach (var file in toRemove)
            {
                _logger.LogWarning("[Settings] Removing missing file from recent list: {Path}", file.FilePath);
            }

            if (toRemove.Count > 0)
            {
                // RemoveAll evaluates FileExists again instead of reusing the toRemove list.
                _settings.RecentFiles.RemoveAll(f => !f.FileExists);
            }
        }

        // The work is synchronous. A completed Task is returned so the method fits the async
        // interface.
        return Task.CompletedTask;
    }

    public string GetAppDataFolder()
    {
        // The test override takes precedence over every per-OS rule below.
        if (_appDataFolderOverride != null)
            return _appDataFolderOverride;

        string appDataBase;

        if (OperatingSystem.IsWindows())
        {
            appDataBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else if (OperatingSystem.IsMacOS())
        {
            // macOS: ~/Library/Application Support/
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            appDataBase = Path.Combine(userProfile, "Library", "Application Support");
        }
        else
        {
            // Linux: follow XDG Base Directory Specification
            // ~/.config/ or $XDG_CONFIG_HOME
            var xdgConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // An unset or empty XDG_CONFIG_HOME falls back to ~/.config. For example,
            // XDG_CONFIG_HOME=/home/u/cfg gives /home/u/cfg/RenlaRa/settings.json.
            if (!string.IsNullOrEmpty(xdgConfigHome))
            {
                appDataBase = xdgConfigHome;
            }
            else
            {
                var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                appDataBase = Path.Combine(userProfile, ".config");
            }
        }

        // Every platform branch ends in a RenlaRa subfolder of its base directory.
        return Path.Combine(appDataBase, "RenlaRa");
    }

    public string GetSettingsFilePath()
    {
        return Path.Combine(GetAppDataFolder(), "settings.json");
    }

    private string GetDefaultDocumentsFolder()
    {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return Path.Combine(documents, "RenlaRa");
    }

    private void TrimRecentFiles()
    {
        // Removes from the end, where the oldest entries are. With MaxRecentFiles 3 and five
        // entries, the last two are dropped.
        while (_settings.RecentFiles.Count > _settings.MaxRecentFiles)
        {
            _settings.RecentFiles.RemoveAt(_settings.RecentFiles.Count - 1);
        }
    }

    private void OnSettingsChanged()
    {
        // Handlers run synchronously on whichever thread made the change.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Encrypt a credential string for storage using AES with machine-specific key derivation.
    /// Returns null if encryption fails or no encryption service is available.
    /// </summary>
    public string? EncryptCredential(string? plainText)
    {
        // Null or empty input, or a missing service, yields null, so nothing is stored for that
        // field. Otherwise the result is whatever the injected service's Encrypt returns.
        if (string.IsNullOrEmpty(plainText) || _encryptionService == null)
            return null;
        return _encryptionService.Encrypt(plainText);
    }

    /// <summary>
    /// Decrypt a credential string from storage using AES with machine-specific key derivation.
    /// Returns null if decryption fails or no encryption service is available.
    /// </summary>
    public string? DecryptCredential(string? encrypted)
    {
        // Follows the same rule as EncryptCredential: null for empty input or a missing service,
        // and otherwise the service's Decrypt result as it is.
        if (string.IsNullOrEmpty(encrypted) || _encryptionService == null)
            return null;
        return _encryptionService.Decrypt(encrypted);
    }
}
