/*
 * Supplies a do-nothing IFileManagementService for design-time use. Every state query reports no
 * open file, no server database, no unsaved changes and no import running. Every async operation
 * completes at once with a success or valid result, and the mutating methods do nothing. The file
 * extension and dialog filter are fixed strings that agree with each other, so a file dialog still
 * gets a usable filter.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Design-time stub for IFileManagementService.
/// </summary>
internal class DesignTimeFileManagementService : IFileManagementService
{
    /// <summary>
    /// The four events are declared only to satisfy the interface; nothing in this class raises
    /// them, so subscribed handlers never run.
    /// </summary>
    public event EventHandler<FileOpenedEventArgs>? FileOpened;
    public event EventHandler<EventArgs>? FileClosed;
    public event EventHandler<EventArgs>? HasUnsavedChangesChanged;
    public event EventHandler<EventArgs>? ImportStateChanged;

    public bool IsFileOpen => false;
    public bool IsNewlyCreated => false;
    public bool IsServerDatabaseOpen => false;
    public string? CurrentFilePath => null;
    public string? CurrentFileName => null;
    public DatabaseSettings? CurrentDatabaseSettings => null;
    public bool HasUnsavedChanges => false;
    public bool IsImportInProgress => false;
    /// <summary>
    /// Ignores the flag, so IsImportInProgress stays false even right after a call with true.
    /// </summary>
    public void SetImportInProgress(bool inProgress) { }
    public string FileExtension => ".oledger";
    public string FileFilter => "OtterLedger Files (*.oledger)|*.oledger";

    /// <summary>
    /// Ignores every argument, including the password options, and creates nothing; the success
    /// result lets a caller carry on as if the file had been made.
    /// </summary>
    public Task<FileOperationResult> CreateFileAsync(string filePath, string baseCurrency,
        string? displayName = null, bool isBusinessFile = false, string? businessName = null,
        bool isPasswordProtected = false, string? passwordHint = null)
        => Task.FromResult(FileOperationResult.Succeeded());

    public Task<FileOperationResult> OpenFileAsync(string filePath, string? password = null)
        => Task.FromResult(FileOperationResult.Succeeded());

    /// <summary>
    /// Always false for any path, including one that does not exist.
    /// </summary>
    public Task<bool> IsFileEncryptedAsync(string filePath)
        => Task.FromResult(false);

    public Task<FileOperationResult> CloseFileAsync(bool confirmUnsavedChanges = true)
        => Task.FromResult(FileOperationResult.Succeeded());

    public Task<FileOperationResult> SaveAsAsync(string newFilePath)
        => Task.FromResult(FileOperationResult.Succeeded());

    public void MarkAsModified() { }
    public void ClearModifiedFlag() { }

    /// <summary>
    /// Accepts any path as valid without touching the file system.
    /// </summary>
    public FileValidationResult ValidateNewFilePath(string filePath)
        => FileValidationResult.Valid();

    public Task<FileOperationResult> SeedInitialCategoriesAsync(IEnumerable<CategorySeedInfo> categories)
        => Task.FromResult(FileOperationResult.Succeeded());

    public Task<FileOperationResult> CreateDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        string baseCurrency,
        string? displayName = null,
        bool isBusinessFile = false,
        string? businessName = null,
        CancellationToken ct = default)
        => Task.FromResult(FileOperationResult.Succeeded());

    public Task<FileOperationResult> ConnectToDatabaseAsync(
        DatabaseConnectionInfo connectionInfo,
        bool savePassword = true,
        CancellationToken ct = default)
        => Task.FromResult(FileOperationResult.Succeeded());
}
