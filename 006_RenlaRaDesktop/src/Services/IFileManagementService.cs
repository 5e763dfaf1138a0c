using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Tracks the single active ledger, either a local file or a server database. Create, open and
/// connect calls each make the new ledger the active one.
/// </summary>
public interface IFileManagementService
{
    /// <summary>
    /// Raised when a ledger becomes active; FileClosed is raised when it stops being active.
    /// </summary>
    event EventHandler<FileOpenedEventArgs>? FileOpened;
    event EventHandler<EventArgs>? FileClosed;
    event EventHandler<EventArgs>? HasUnsavedChangesChanged;

    /// <summary>
    /// Fires when an import operation starts or ends.
    /// </summary>
    event EventHandler<EventArgs>? ImportStateChanged;

    bool IsFileOpen { get; }
    /// <summary>
    /// True when the active ledger is a server database rather than a local file.
    /// </summary>
    bool IsServerDatabaseOpen { get; }
    bool IsNewlyCreated { get; }
    bool IsImportInProgress { get; }
    /// <summary>
    /// Sets IsImportInProgress and signals ImportStateChanged. Pair a true with a false, also on
    /// failure, or the flag stays set.
    /// </summary>
    void SetImportInProgress(bool inProgress);
    string? CurrentFilePath { get; }
    string? CurrentFileName { get; }
    DatabaseSettings? CurrentDatabaseSettings { get; }
    /// <summary>
    /// MarkAsModified sets this and ClearModifiedFlag clears it; HasUnsavedChangesChanged follows
    /// each change.
    /// </summary>
    bool HasUnsavedChanges { get; }

    /// <summary>Create a new file (or database) and open it.</summary>
    Task<FileOperationResult> CreateFileAsync(
        string filePath,
        string baseCurrency,
        string? displayName = null,
        bool isBusinessFile = false,
        string? businessName = null,
        bool isPasswordProtected = false,
        string? passwordHint = null);

    /// <summary>Open an existing file (or database) and set it as active.</summary>
    Task<FileOperationResult> OpenFileAsync(
        string filePath,
        string? password = null);

    /// <summary>Whether the file at the given path is encrypted with a password.</summary>
    Task<bool> IsFileEncryptedAsync(string filePath);

    /// <summary>Close the currently open file or server database.</summary>
    Task<FileOperationResult> CloseFileAsync(bool confirmUnsavedChanges = true);

    /// <summary>Save the current file to a new location.</summary>
    Task<FileOperationResult> SaveAsAsync(string newFilePath);

    /// <summary>Mark the current file as having unsaved changes.</summary>
    void MarkAsModified();

    /// <summary>Clear the modified flag after a successful save.</summary>
    void ClearModifiedFlag();

    /// <summary>Validate a file path for creation.</summary>
    FileValidationResult ValidateNewFilePath(string filePath);

    /// <summary>Get the expected file extension.</summary>
    string FileExtension { get; }

    /// <summary>Get file filter string for dialogs.</summary>
    string FileFilter { get; }

    /// <summary>
    /// Seeds initial category tree on a freshly created database.
    /// </summary>
    Task<FileOperationResult> SeedInitialCategoriesAsync(
        IEnumerable<CategorySeedInfo> categories);

    /// <summary>Create a new server database with the given connection and open it.</summary>
    Task<FileOperationResult> CreateDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        string baseCurrency,
        string? displayName = null,
        bool isBusinessFile = false,
        string? businessName = null,
        CancellationToken ct = default);

    /// <summary>Connect to an existing server database and open it.</summary>
    Task<FileOperationResult> ConnectToDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        bool savePassword = true,
        CancellationToken ct = default);
}
