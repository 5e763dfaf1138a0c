using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Settings is set only by Succeeded and ErrorMessage only by Failed, so each is null on the other
/// path.
/// </summary>
public class ConnectionResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// The settings for the connection. Returned for successful connections so the
    /// caller can build a connection string and persist the database path / provider.
    /// </summary>
    public DatabaseSettings? Settings { get; init; }

    /// <summary>
    /// Settings is required here because callers build the connection string from it after a
    /// successful connect.
    /// </summary>
    public static ConnectionResult Succeeded(DatabaseSettings settings) => new() { Success = true, Settings = settings };
    public static ConnectionResult Failed(string error) => new() { Success = false, ErrorMessage = error };
}
