using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Raised once a connection is in place; the identifier's form depends on the engine in Settings.
/// </summary>
public class DatabaseConnectedEventArgs : EventArgs
{
    /// <summary>A file path for the SQLite/Access engines; a connection string for the server-based (SQL Server) engine.</summary>
    public string ConnectionIdentifier { get; }
    public DatabaseSettings Settings { get; }

    public DatabaseConnectedEventArgs(
        string connectionIdentifier,
        DatabaseSettings settings)
    {
        ConnectionIdentifier = connectionIdentifier;
        Settings = settings;
    }
}
