/*
 * Tracks one SQLite connection, opened in WAL mode with the password provider's current password,
 * and accepts a file only if a DatabaseSettings row can be read from it. ConnectAsync tears down
 * an open connection first. On success it records the identifier, passes it to the path provider
 * and raises Connected. If an exception is thrown, it disposes the connection and clears both the
 * path and the password. DisconnectAsync resets every field, clears the pools, path and password,
 * raises Disconnected, then forces a GC and waits briefly so the file can be released.
 */
using Microsoft.Data.Sqlite;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Infrastructure.Data.Sqlite;

/// <summary>
/// SQLite database connection service
/// </summary>
public class SqliteDatabaseConnectionService : IDatabaseConnectionService
{
	private readonly IDatabasePathProvider _databasePathProvider;
	private readonly IDatabasePasswordProvider _passwordProvider;

	/// <summary>
	/// Set by a successful ConnectAsync and reset together by DisconnectAsync.
	/// </summary>
	private SqliteConnection? _currentConnection;
	private DatabaseSettings? _currentSettings;
	private string? _currentIdentifier;

	/// <summary>
	/// Reads the live connection state, so a connection that has been closed or dropped reports
	/// false even while the field is non-null.
	/// </summary>
	public bool IsConnected => _currentConnection?.State == System.Data.ConnectionState.Open;
	public string? CurrentConnectionIdentifier => _currentIdentifier;
	public DatabaseSettings? CurrentDatabaseSettings => _currentSettings;

	public event EventHandler<DatabaseConnectedEventArgs>? Connected;
	public event EventHandler<EventArgs>? Disconnected;

	public SqliteDatabaseConnectionService(
		IDatabasePathProvider databasePathProvider,
		IDatabasePasswordProvider passwordProvider)
	{
		_databasePathProvider = databasePathProvider;
		_passwordProvider = passwordProvider;
	}

	/// <inheritdoc />
	public async Task<ConnectionResult> ConnectAsync(
		string connectionIdentifier,
		CancellationToken ct = default)
	{
		// Goes through the full DisconnectAsync path, including its pool clearing, GC and delay,
		// before opening the new file.
		if (IsConnected)
		{
			await DisconnectAsync(ct);
		}

		try
		{
			var connectionString = BuildConnectionString(connectionIdentifier);

			_currentConnection = new SqliteConnection(connectionString);
			await _currentConnection.OpenAsync(ct);

			// WAL is requested on every open. In SQLite the journal mode persists in the file
			// itself.
			using (var walCmd = _currentConnection.CreateCommand())
			{
				walCmd.CommandText = "PRAGMA journal_mode=WAL;";
				await walCmd.ExecuteNonQueryAsync(ct);
			}

			// Load database settings to validate
			_currentSettings = await LoadDatabaseSettingsAsync(_currentConnection, ct);

			// Null covers a missing or empty table and any read or parse error. The path and
			// password are left untouched on this path.
			if (_currentSettings == null)
			{
				await _currentConnection.CloseAsync();
				await _currentConnection.DisposeAsync();
				_currentConnection = null;
				return ConnectionResult.Failed("Invalid database: missing DatabaseSettings table");
			}

			// Recorded only after validation passes, so a rejected file never becomes the current
			// one.
			_currentIdentifier = connectionIdentifier;
			_databasePathProvider.SetPath(connectionIdentifier);

			Connected?.Invoke(this, new DatabaseConnectedEventArgs(connectionIdentifier, _currentSettings));

			return ConnectionResult.Succeeded(_currentSettings);
		}
		catch (Exception ex)
		{
			// Catching here also covers failures from OpenAsync, such as a missing file or a wrong
			// password.
			if (_currentConnection != null)
			{
				await _currentConnection.DisposeAsync();
				_currentConnection = null;
			}

			_databasePathProvider.ClearPath();
			_passwordProvider.ClearPassword();
			return ConnectionResult.Failed($"Connection failed: {ex.Message}");
		}
	}

	/// <inheritdoc />
	public async Task DisconnectAsync(CancellationToken ct = default)
	{
		// Save the identifier before clearing it, so we can clear the connection pool
		var pathToRelease = _currentIdentifier;

		if (_currentConnection != null)
		{
			await _currentConnection.CloseAsync();
			await _currentConnection.DisposeAsync();
			_currentConnection = null;
		}

		_currentIdentifier = null;
		_currentSettings = null;
		_databasePathProvider.ClearPath();

		// Explicitly clear the connection pool for this specific database file
		// This ensures the file lock is released immediately rather than waiting for GC
		if (!string.IsNullOrEmpty(pathToRelease))
		{
			// ClearPool finds the pool by connection string, so the string is rebuilt with the
			// same password. This must happen before the password is cleared below, or the strings
			// would differ.
			var builder = BuildConnectionString(pathToRelease);
			using var tempConnection = new SqliteConnection(builder);
			SqliteConnection.ClearPool(tempConnection);
		}

		// Also clear all other pools to ensure no stale connections remain
		SqliteConnection.ClearAllPools();

		_passwordProvider.ClearPassword();
		// Raised even when nothing was connected.
		Disconnected?.Invoke(this, EventArgs.Empty);

		// Force garbage collection to ensure finalizers run
		// This helps release any lingering unmanaged resources
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		// Additional pool clearing after GC
		SqliteConnection.ClearAllPools();

		// Give the OS time to release file handles
		await Task.Delay(100, ct);
	}

	private string BuildConnectionString(string identifier)
	{
		// ReadWrite mode makes opening a file that does not exist fail instead of creating one.
		// With shared cache, connections to the same file share one cache.
		var builder = new SqliteConnectionStringBuilder
		{
			DataSource = identifier,
			Mode = SqliteOpenMode.ReadWrite,
			Cache = SqliteCacheMode.Shared
		};

		if (_passwordProvider.HasPassword)
		{
			builder.Password = _passwordProvider.CurrentPassword;
		}

		return builder.ToString();
	}

	/// <summary>
	/// Maps only the first row. A missing required column or an unparsable Guid or date throws, and
	/// the catch turns that into null. A table with no rows also gives null.
	/// </summary>
	private static async Task<DatabaseSettings?> LoadDatabaseSettingsAsync(
		SqliteConnection connection,
		CancellationToken ct)
	{
		try
		{
			using var cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT * FROM DatabaseSettings LIMIT 1;";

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
					HasBusinessData = Convert.ToInt32(reader["HasBusinessData"]) == 1,
					BusinessName = reader["BusinessName"] is DBNull ? null : reader["BusinessName"]?.ToString(),
					IsPasswordProtected = HasColumn(reader, "IsPasswordProtected") &&
						   !(reader["IsPasswordProtected"] is DBNull) &&
						   Convert.ToInt32(reader["IsPasswordProtected"]) == 1
				};
			}
		}
		catch
		{
			return null;
		}

		return null;
	}

	/// <summary>
	/// Case-insensitive scan. It lets a table without IsPasswordProtected read as false instead of
	/// throwing.
	/// </summary>
	private static bool HasColumn(System.Data.Common.DbDataReader reader, string columnName)
	{
		for (int i = 0; i < reader.FieldCount; i++)
		{
			if (reader.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}
}
