using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for managing database connections.
/// </summary>
public interface IDatabaseConnectionService
{
    /// <summary>
    /// Gets whether there's an active database connection.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets the current connection identifier (file path or database name).
    /// </summary>
    string? CurrentConnectionIdentifier { get; }

    /// <summary>
    /// Gets the current database settings.
    /// </summary>
    Common.Models.DatabaseSettings? CurrentDatabaseSettings { get; }

    /// <summary>
    /// Connects to the database identified by the given connection identifier.
    /// </summary>
    Task<ConnectionResult> ConnectAsync(string connectionIdentifier, CancellationToken ct = default);

    /// <summary>
    /// Disconnects from the current database.
    /// </summary>
    Task DisconnectAsync(CancellationToken ct = default);

    /// <summary>
    /// Raised when a database connection is established.
    /// </summary>
    event EventHandler<DatabaseConnectedEventArgs>? Connected;

    /// <summary>
    /// Raised when the database connection is closed.
    /// </summary>
    event EventHandler<EventArgs>? Disconnected;
}
