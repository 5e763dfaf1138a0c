/*
 * Opens a PostgreSQL connection from a connection string and checks that the database holds a
 * readable settings row. It then keeps the connection, its settings and its identifier as the
 * current state until the next connect or disconnect. A single-slot semaphore serializes
 * ConnectAsync and DisconnectAsync, and DisconnectInternalAsync runs only while that gate is held.
 * The identifier is published to IDatabasePathProvider after a successful connect and cleared on
 * every failure or disconnect. The Connected and Disconnected events are raised while the gate is
 * still held.
 */
using Npgsql;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Infrastructure.Data.PostgreSql;

/// <summary>
/// Keeps one open connection to the PostgreSQL company database, the counterpart of the SQLite
/// and SQL Server connection services. A database counts as one of this program's only when its
/// DatabaseSettings row can be read.
/// </summary>
public class PostgreSqlDatabaseConnectionService : IDatabaseConnectionService
{
    private readonly IDatabasePathProvider _databasePathProvider;
    /// <summary>
    /// Allows one connect or disconnect at a time. Event handlers run while it is held, so a
    /// handler that waits for another connect or disconnect to finish would never get the gate.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    private NpgsqlConnection? _currentConnection;
    private DatabaseSettings? _currentSettings;
    private string? _currentIdentifier;

    /// <summary>
    /// True only while the stored connection is open; a connection the server has dropped reads as
    /// disconnected even though the fields still hold it.
    /// </summary>
    public bool IsConnected => _currentConnection?.State == System.Data.ConnectionState.Open;
    public string? CurrentConnectionIdentifier => _currentIdentifier;
    public DatabaseSettings? CurrentDatabaseSettings => _currentSettings;

    public event EventHandler<DatabaseConnectedEventArgs>? Connected;
    public event EventHandler<EventArgs>? Disconnected;

    public PostgreSqlDatabaseConnectionService(IDatabasePathProvider databasePathProvider)
    {
        _databasePathProvider = databasePathProvider;
    }

    public async Task<ConnectionResult> ConnectAsync(string connectionIdentifier, CancellationToken ct = default)
    {
        // Cancellation while waiting here throws before the try, so the gate is not released when
        // it was never taken.
        await _gate.WaitAsync(ct);
        try
        {
            // Switching databases closes the old one first, so Disconnected is raised before the
            // new Connected.
            if (IsConnected)
                await DisconnectInternalAsync();

            NpgsqlConnection? connection = null;
            try
            {
                connection = new NpgsqlConnection(connectionIdentifier);
                await connection.OpenAsync(ct);

                var settings = await LoadDatabaseSettingsAsync(connection, ct);
                // Null means the table or the row is missing, or the query failed at the server.
                // The opened connection is disposed so nothing stays open for the rejected
                // database.
                if (settings == null)
                {
                    await connection.DisposeAsync();
                    _databasePathProvider.ClearPath();
                    return ConnectionResult.Failed("Invalid database: missing DatabaseSettings table");
                }

                _currentConnection = connection;
                _currentSettings = settings;
                _currentIdentifier = connectionIdentifier;
                // Published only after validation, so other services never see a rejected database.
                _databasePathProvider.SetPath(connectionIdentifier);

                Connected?.Invoke(this, new DatabaseConnectedEventArgs(connectionIdentifier, settings));
                return ConnectionResult.Succeeded(settings);
            }
            catch (Exception ex)
            {
                // Reached for any failure after the gate is taken, including cancellation during
                // OpenAsync and a missing column in the settings row. ConnectAsync reports these
                // as a Failed result rather than throwing.
                if (connection != null)
                    await connection.DisposeAsync();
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

    private async Task DisconnectInternalAsync()
    {
        // With no current connection it still clears the state and the path and raises
        // Disconnected.
        if (_currentConnection != null)
        {
            await _currentConnection.CloseAsync();
            await _currentConnection.DisposeAsync();
            _currentConnection = null;
        }

        _currentIdentifier = null;
        _currentSettings = null;
        _databasePathProvider.ClearPath();
        // Pooled physical connections are dropped as well, so closing here leaves no idle sessions
        // on the server.
        NpgsqlConnection.ClearAllPools();
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reads the single settings row that PostgreSqlDatabaseInitializationService writes; null when
    /// the table or the row is missing.
    /// </summary>
    private static async Task<DatabaseSettings?> LoadDatabaseSettingsAsync(NpgsqlConnection connection, CancellationToken ct)
    {
        try
        {
            await using var cmd = connection.CreateCommand();
            // Only the first row is read. A missing table raises a PostgresException, which is an
            // NpgsqlException, and the empty catch turns it into null.
            cmd.CommandText = "SELECT * FROM \"DatabaseSettings\" LIMIT 1;";
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                // Columns are read by name, and text values go through ToString and a parse. The
                // three nullable text columns map DBNull to null. A missing column throws an
                // exception this method does not catch, so ConnectAsync reports it as a connection
                // failure.
                return new DatabaseSettings
                {
                    Id = Guid.Parse(reader["Id"].ToString()!),
                    BaseCurrency = reader["BaseCurrency"].ToString()!,
                    CreatedByVersion = reader["CreatedByVersion"].ToString()!,
                    CreatedAt = DateTime.Parse(reader["CreatedAt"].ToString()!, null, System.Globalization.DateTimeStyles.RoundtripKind),
                    SchemaVersion = Convert.ToInt32(reader["SchemaVersion"]),
                    LastModifiedAt = DateTime.Parse(reader["LastModifiedAt"].ToString()!, null, System.Globalization.DateTimeStyles.RoundtripKind),
                    DisplayName = reader["DisplayName"] is DBNull ? null : reader["DisplayName"]?.ToString(),
                    Description = reader["Description"] is DBNull ? null : reader["Description"]?.ToString(),
                    HasBusinessData = Convert.ToBoolean(reader["HasBusinessData"]),
                    BusinessName = reader["BusinessName"] is DBNull ? null : reader["BusinessName"]?.ToString()
                };
            }
        }
        catch (NpgsqlException)
        {
        }

        return null;
    }
}
