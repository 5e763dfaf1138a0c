namespace RenlaRa.Desktop.Models;

/// <summary>
/// Persisted application settings.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Default file path to open on startup.
    /// </summary>
    public string? DefaultFilePath { get; set; }

    /// <summary>
    /// List of recently opened files.
    /// </summary>
    public List<RecentFile> RecentFiles { get; set; } = [];

    /// <summary>
    /// Maximum number of recent files to remember.
    /// </summary>
    public int MaxRecentFiles { get; set; } = 10;

    /// <summary>
    /// Whether to open the last used file on startup.
    /// </summary>
    public bool OpenLastFileOnStartup { get; set; } = true;

    /// <summary>
    /// The last file that was opened (for auto-open on startup).
    /// </summary>
    public string? LastOpenedFile { get; set; }

    /// <summary>
    /// Window position and size.
    /// </summary>
    public WindowSettings? Window { get; set; }

    /// <summary>
    /// Theme preference: "Light", "Dark", or "System".
    /// </summary>
    public string Theme { get; set; } = "Light";
}

/// <summary>
/// Represents a recently opened file or database connection.
/// </summary>
public class RecentFile
{
    /// <summary>
    /// Provider type: 0 = SQLite, 1 = SqlServer, 2 = PostgreSql.
    /// </summary>
    public int ProviderType { get; set; }

    /// <summary>
    /// Full path to the database file (SQLite only).
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// SQL Server server name (SqlServer only).
    /// </summary>
    public string? ServerName { get; set; }

    /// <summary>
    /// Database name (SqlServer/PostgreSql).
    /// </summary>
    public string? DatabaseName { get; set; }

    /// <summary>
    /// PostgreSQL host address (PostgreSql only).
    /// </summary>
    public string? Host { get; set; }

    /// <summary>
    /// PostgreSQL port number (PostgreSql only).
    /// </summary>
    public int? Port { get; set; }

    /// <summary>
    /// User-facing display name for this file.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The currency this book is based on.
    /// </summary>
    public string BaseCurrency { get; set; } = "USD";

    /// <summary>
    /// When this file was last opened.
    /// </summary>
    public DateTime LastOpened { get; set; }

    /// <summary>
    /// Whether to use Windows Authentication (SqlServer only).
    /// </summary>
    public bool UseWindowsAuth { get; set; } = true;

    /// <summary>
    /// Encrypted username (SqlServer only).
    /// </summary>
    public string? EncryptedUsername { get; set; }

    /// <summary>
    /// Encrypted password (SqlServer only).
    /// </summary>
    public string? EncryptedPassword { get; set; }

    /// <summary>
    /// Whether this book is password-protected for opening.
    /// </summary>
    public bool IsPasswordProtected { get; set; }

    /// <summary>
    /// Optional hint displayed before prompting for the password.
    /// Only used when <see cref="IsPasswordProtected"/> is true.
    /// </summary>
    public string? PasswordHint { get; set; }

    /// <summary>
    /// Whether the SQLite file exists on disk (always true for server databases).
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool FileExists => ProviderType != 0 || File.Exists(FilePath);

    /// <summary>
    /// Get the directory containing the SQLite file.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string? Directory => Path.GetDirectoryName(FilePath);

    /// <summary>
    /// Get just the filename without extension.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FilePath);

    /// <summary>
    /// Summary string for display in File Manager (server + database or path).
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string DisplaySubtitle => ProviderType switch
    {
        0 => FilePath,
        1 => $"{ServerName} / {DatabaseName}",
        2 => $"{Host}:{Port ?? 5432} / {DatabaseName}",
        _ => FilePath
    };
}

/// <summary>
/// Window position and size settings.
/// </summary>
public class WindowSettings
{
    /// <summary>
    /// Window coordinates and size in whatever units the window code stores; all default to zero
    /// when the section is present but empty.
    /// </summary>
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// When true, the window is restored maximized, and X, Y, Width and Height describe the
    /// normal-state bounds.
    /// </summary>
    public bool IsMaximized { get; set; }
}
