namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Event args for when the database path changes.
/// </summary>
public class DatabasePathChangedEventArgs : EventArgs
{
    /// <summary>
    /// The new database path, or null if cleared.
    /// </summary>
    public string? NewPath { get; }

    /// <summary>
    /// The previous path before the change.
    /// </summary>
    public string? PreviousPath { get; }

    /// <summary>
    /// Both paths may be null: a null NewPath means the path was cleared, and a null PreviousPath
    /// means no database was open before.
    /// </summary>
    public DatabasePathChangedEventArgs(string? newPath, string? previousPath)
    {
        // Keeping the previous path lets handlers release state tied to the old file before the
        // new one is used.
        NewPath = newPath;
        PreviousPath = previousPath;
    }
}

/// <summary>
/// Provides access to the current database path.
/// </summary>
public interface IDatabasePathProvider
{
    /// <summary>
    /// Gets the current database path, or null if no database is open.
    /// </summary>
    string? CurrentPath { get; }

    /// <summary>
    /// Indicates whether a database is currently open.
    /// </summary>
    bool HasOpenFile { get; }

    /// <summary>
    /// Sets the current database path.
    /// </summary>
    void SetPath(string path);

    /// <summary>
    /// Clears the current database path.
    /// </summary>
    void ClearPath();

    /// <summary>
    /// Raised when the database path changes.
    /// </summary>
    event EventHandler<DatabasePathChangedEventArgs>? PathChanged;
}
