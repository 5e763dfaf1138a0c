/*
 * Opens and holds one SQL Server connection to a user database, and accepts that database only if
 * a DatabaseSettings row can be read from it. ConnectAsync and DisconnectAsync both wait on the
 * same one-slot semaphore, so their steps never interleave. ConnectAsync first tears down an open
 * connection through DisconnectInternalAsync. On success, the connection, settings and identifier
 * fields are set, the path provider receives the identifier, and Connected is raised. When opening
 * or validating fails, the path is cleared and a failed result is returned instead of an
 * exception.
 */
using Microsoft.Data.SqlClient;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Infrastructure.Data.SqlServer;

/// <summary>
/// Microsoft SQL Server connection service - manages external user databases.
/// Validates database by checking for DatabaseSettings table (required for identity).
/// </summary>
public class SqlServerDatabaseConnectionService : IDatabaseConnectionService
{
    private readonly IDatabasePathProvider _databasePathProvider;
    private SqlConnection? _currentConnection;
    private DatabaseSettings? _currentSettings;
    private string? _currentIdentifier;
    /// <summary>
    /// If the token is already cancelled, WaitAsync throws before the try block, so Release only
    /// runs after a wait that succeeded.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// True only while the held connection reports Open; in any other state this is false, even
    /// though the identifier and settings fields stay set.
    /// </summary>
    public bool IsConnected => _currentConnection?.State == System.Data.ConnectionState.Open;
    public string? CurrentConnectionIdentifier => _currentIdentifier;
    public DatabaseSettings? CurrentDatabaseSettings => _currentSettings;

    public event EventHandler<DatabaseConnectedEventArgs>? Connected;
    public event EventHandler<EventArgs>? Disconnected;

    public SqlServerDatabaseConnectionService(
        IDatabasePathProvider databasePathProvider)
    {
        _databasePathProvider = databasePathProvider;
    }

    public async Task<ConnectionResult> ConnectAsync(string connectionIdentifier, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // Because the full disconnect runs, replacing a live connection raises Disconnected
            // before the new Connected.
            if (IsConnected)
                await DisconnectInternalAsync();

            SqlConnection? connection = null;
            try
            {
                // Validate connection and load settings
                connection = new SqlConnection(connectionIdentifier);
                await connection.OpenAsync(ct);

                var settings = await LoadDatabaseSettingsAsync(connection, ct);
                // Null covers both an empty table and any read error, because
                // LoadDatabaseSettingsAsync swallows exceptions. The connection is disposed here
                // because it is never stored in a field.
                if (settings == null)
                {
                    await connection.DisposeAsync();
                    _databasePathProvider.ClearPath();
                    return ConnectionResult.Failed("Invalid database: missing DatabaseSettings table");
                }

                // Valid database - assign to fields
                _currentConnection = connection;
                _currentSettings = settings;
                _currentIdentifier = connectionIdentifier;

                // The raw connection string is passed as the path.
                _databasePathProvider.SetPath(connectionIdentifier);

                // Raise connected event
                Connected?.Invoke(this, new DatabaseConnectedEventArgs(connectionIdentifier, settings));

                return ConnectionResult.Succeeded(settings);
            }
            catch (Exception ex)
            {
                // The connection is null only when the SqlConnection constructor rejected the
                // string. Dispose errors are swallowed so that the original failure message is the
                // one returned.
                if (connection != null)
                {
                    try { await connection.DisposeAsync(); } catch { }
                }
                _databasePathProvider.ClearPath();
                return ConnectionResult.Failed($"Connection failed: {ex.Message}");
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task DisconnectAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            await DisconnectInternalAsync();
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The caller must already hold _gate.
    /// </summary>
    private async Task DisconnectInternalAsync()
    {
        if (_currentConnection != null)
        {
            try
            {
                await _currentConnection.CloseAsync();
                await _currentConnection.DisposeAsync();
            }
            catch { }
            _currentConnection = null;
        }

        _currentIdentifier = null;
        _currentSettings = null;
        // The next call clears the pools for every connection string in the process, not just this
        // database's.
        _databasePathProvider.ClearPath();

        // Clear connection pool to ensure fresh connections
        SqlConnection.ClearAllPools();

        // Raise disconnected event
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Columns are read by name from the first row. A missing table or column, or an unparsable
    /// Guid, date or number, throws and becomes null. Only DisplayName, Description and
    /// BusinessName map DBNull to null. A DBNull in another text column becomes an empty string,
    /// and in a parsed column it throws.
    /// </summary>
    private static async Task<DatabaseSettings?> LoadDatabaseSettingsAsync(SqlConnection connection, CancellationToken ct)
    {
        try
        {
            using var cmd = connection.CreateCommand();
            // With no ORDER BY, which row TOP 1 returns is left to the server when the table holds
            // several.
            cmd.CommandText = "SELECT TOP 1 * FROM DatabaseSettings;";

            using var reader = await cmd.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                return new DatabaseSettings
                {
                    Id = Guid.Parse(reader["Id"].ToString()!),
                    BaseCurrency = reader["BaseCurrency"].ToString()!,
                    CreatedByVersion = reader["CreatedByVersion"].ToString()!,
                    CreatedAt = DateTime.Parse(reader["CreatedAt"].ToString()!),
                    SchemaVersion = Convert.ToInt32(reader["SchemaVersion"]),
                    LastModifiedAt = DateTime.Parse(reader["LastModifiedAt"].ToString()!),
                    DisplayName = reader["DisplayName"] is DBNull ? null : reader["DisplayName"]?.ToString(),
                    Description = reader["Description"] is DBNull ? null : reader["Description"]?.ToString(),
                    HasBusinessData = Convert.ToBoolean(reader["HasBusinessData"]),
                    BusinessName = reader["BusinessName"] is DBNull ? null : reader["BusinessName"]?.ToString()
                };
            }
        }
        catch { }

        // Reached both when the table has no rows and after any swallowed exception.
        return null;
    }
}
