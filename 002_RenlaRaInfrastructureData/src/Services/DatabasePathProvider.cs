using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Holds the path (or connection string) of the company file that is open. One instance serves
/// the whole process; every new context reads it when it is built.
/// </summary>
public class DatabasePathProvider : IDatabasePathProvider
{
    private readonly object _lock = new();
    private string? _currentPath;

    public string? CurrentPath
    {
        get { lock (_lock) return _currentPath; }
    }

    public bool HasOpenFile
    {
        get { lock (_lock) return !string.IsNullOrEmpty(_currentPath); }
    }

    public event EventHandler<DatabasePathChangedEventArgs>? PathChanged;

    public void SetPath(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        string? previous;
        lock (_lock)
        {
            previous = _currentPath;
            _currentPath = path;
        }
        if (previous != path)
            PathChanged?.Invoke(this, new DatabasePathChangedEventArgs(path, previous));
    }

    public void ClearPath()
    {
        string? previous;
        lock (_lock)
        {
            previous = _currentPath;
            _currentPath = null;
        }
        if (previous is not null)
            PathChanged?.Invoke(this, new DatabasePathChangedEventArgs(null, previous));
    }
}
