using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Sqlite;

/// <summary>
/// SQLite-specific backup provider
/// </summary>
public class SqliteBackupProvider : IDatabaseBackupProvider
{
	private readonly IDatabasePasswordProvider _passwordProvider;
	private readonly ILogger _logger;
	public string BackupFileExtension => ".db";

	/// <summary>
	/// The password provider is read on each call, so a backup always uses the key current at that
	/// moment.
	/// </summary>
	public SqliteBackupProvider(
		IDatabasePasswordProvider passwordProvider,
		ILogger logger)
	{
		_passwordProvider = passwordProvider;
		_logger = logger;
	}

	/// <inheritdoc />
	public async Task<DatabaseBackupResult> CreateBackupAsync(
		string connectionIdentifier,
		string destinationPath,
		CancellationToken ct = default)
	{
		try
		{
			// The source is opened read-only so taking a backup can never write to the live books.
			var sourceBuilder = new SqliteConnectionStringBuilder
			{
				DataSource = connectionIdentifier,
				Mode = SqliteOpenMode.ReadOnly
			};

			if (_passwordProvider.HasPassword)
			{
				sourceBuilder.Password = _passwordProvider.CurrentPassword;
			}

			var destBuilder = new SqliteConnectionStringBuilder
			{
				DataSource = destinationPath,
				Mode = SqliteOpenMode.ReadWriteCreate
			};

			// The copy gets the same password as the source, so an encrypted database yields an
			// encrypted backup.
			if (_passwordProvider.HasPassword)
			{
				destBuilder.Password = _passwordProvider.CurrentPassword;
			}

			var sourceConnString = sourceBuilder.ToString();
			var destConnString = destBuilder.ToString();

			SqliteConnection? sourceConn = null;
			SqliteConnection? destConn = null;

			try
			{
				sourceConn = new SqliteConnection(sourceConnString);
				destConn = new SqliteConnection(destConnString);

				await sourceConn.OpenAsync(ct);
				await destConn.OpenAsync(ct);

				// Use SqliteConnection.BackupDatabase - the .NET equivalent of SQLite backup API
				sourceConn.BackupDatabase(destConn);

				_logger.LogDebug("SQLite backup API completed successfully");
			}
			finally
			{
				// ✅ Complete cleanup of destination connection AND pool
				if (destConn != null)
				{
					await destConn.CloseAsync();
					await destConn.DisposeAsync();
				}
				if (sourceConn != null)
				{
					await sourceConn.CloseAsync();
					await sourceConn.DisposeAsync();
				}

				// ✅ Clear destination connection pool
				SqliteConnection.ClearPool(new SqliteConnection(destConnString));
				SqliteConnection.ClearAllPools();
				// A cancellation here throws after the backup finished and is reported as a
				// failure.
				await Task.Delay(100, ct); // Give the OS time to release file handles
			}

			return DatabaseBackupResult.Succeeded();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "SQLite backup failed");
			return DatabaseBackupResult.Failed($"SQLite backup failed: {ex.Message}");
		}
	}

	/// <inheritdoc />
	public async Task<DatabaseBackupResult> RestoreBackupAsync(
		string connectionIdentifier,
		string backupFilePath,
		CancellationToken ct = default)
	{
		try
		{
			if (!File.Exists(backupFilePath))
			{
				return DatabaseBackupResult.Failed("Backup file not found");
			}

			// Copy backup to destination
			File.Copy(backupFilePath, connectionIdentifier, overwrite: true);

			// Also copy WAL and SHM if they exist
			var sourceWal = backupFilePath + "-wal";
			var sourceShm = backupFilePath + "-shm";
			var destWal = connectionIdentifier + "-wal";
			var destShm = connectionIdentifier + "-shm";

			// Copying the -wal and -shm files that sit next to the backup keeps its last commits;
			// any old target WAL or SHM left when the backup has none is removed.
			if (File.Exists(sourceWal))
			{
				File.Copy(sourceWal, destWal, overwrite: true);
			}
			else
			{
				File.Delete(destWal);
			}

			if (File.Exists(sourceShm))
			{
				File.Copy(sourceShm, destShm, overwrite: true);
			}
			else
			{
				File.Delete(destShm);
			}

			_logger.LogInformation("SQLite database restored to {Path}", connectionIdentifier);

			return DatabaseBackupResult.Succeeded();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "SQLite restore failed");
			return DatabaseBackupResult.Failed($"SQLite restore failed: {ex.Message}");
		}
	}

	/// <inheritdoc />
	public Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default)
	{
		// SQLite has no prerequisite checks - backup API is built-in
		return Task.FromResult(DatabaseBackupResult.Succeeded());
	}
}
