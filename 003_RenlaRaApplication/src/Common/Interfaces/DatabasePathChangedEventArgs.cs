/*
 * Carries the previous and the new database path to listeners of a path change.
 */
namespace RenlaRa.Application.Common.Interfaces;

public class DatabasePathChangedEventArgs : EventArgs
{
    public string OldPath { get; }
    public string NewPath { get; }

    public DatabasePathChangedEventArgs(string oldPath, string newPath)
    {
        OldPath = oldPath;
        NewPath = newPath;
    }
}
