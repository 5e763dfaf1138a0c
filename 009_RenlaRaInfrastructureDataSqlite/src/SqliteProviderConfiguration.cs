namespace RenlaRa.Infrastructure.Data.Sqlite;

using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

public class SqliteProviderConfiguration : IDatabaseProviderConfiguration {
  private static readonly object _initLock = new();
  private static bool _sqlCipherInitialized;
  private readonly IDatabasePasswordProvider _passwordProvider;

  public SqliteProviderConfiguration(IDatabasePasswordProvider passwordProvider) {
    _passwordProvider = passwordProvider;
    EnsureSqlCipherInitialized();
  }

  public string ProviderName => "SQLite";

  /// <summary>
  /// Double-checked lock: the outer read skips locking once set, and the inner read keeps two
  /// racing constructors from both selecting the native provider.
  /// </summary>
  private static void EnsureSqlCipherInitialized() {
    if (_sqlCipherInitialized) {
      return;
    }

    lock (_initLock) {
      if (_sqlCipherInitialized) {
        return;
      }

      try {
        SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
      } catch (InvalidOperationException) {
      }

      try {
        using var conn = new SqliteConnection("Data Source=:memory:");
        conn.Open();
        using var pragma = conn.CreateCommand();
        pragma.CommandText = "PRAGMA cipher;";
        var version = pragma.ExecuteScalar()?.ToString();
        // Only SQLite3 Multiple Ciphers answers the cipher pragma, so plain e_sqlite3 returns
        // nothing here and is caught before any password is applied.
        if (string.IsNullOrEmpty(version)) {
          throw new InvalidOperationException(
              "SQLite3 Multiple Ciphers is required for database encryption but e_sqlite3 loaded instead. " +
              "Ensure SQLite3MC.PCLRaw.bundle is referenced and e_sqlite3 is excluded.");
        }
      } catch (InvalidOperationException) {
        // This clause must stay ahead of the general catch, or the missing-cipher error thrown
        // above would be swallowed and startup would go on without encryption.
        throw;
      } catch (Exception) {
      }

      // The flag is set only after the probe, so a failed check throws on every later construction
      // instead of being cached as done.
      _sqlCipherInitialized = true;
    }
  }

  public void ConfigureDbContext(DbContextOptionsBuilder options,
        string connectionIdentifier) {
    var connectionString = BuildConnectionString(connectionIdentifier);

    options.UseSqlite(connectionString, sqliteOptions => {
      sqliteOptions.CommandTimeout(30);
      sqliteOptions.MigrationsAssembly("RenlaRa.Infrastructure.Data.Sqlite");
    });
  }

  public string BuildConnectionString(string connectionIdentifier) {
    var builder = new SqliteConnectionStringBuilder {
      DataSource = connectionIdentifier,
      Mode = SqliteOpenMode.ReadWriteCreate,
      // Private: on a shared cache each connection's cipher key (PRAGMA key) resets the pages the
      // migration's other connections share, and an encrypted file reads as a malformed schema.
      Cache = SqliteCacheMode.Private,
    };

    // Without a password the connection string carries no key, so the file opens unencrypted.
    if (_passwordProvider.HasPassword) {
      builder.Password = _passwordProvider.CurrentPassword;
    }

    return builder.ToString();
  }

  public async Task ConfigurePerformanceOptionsAsync(DbContext context, CancellationToken ct = default) {
    var connection = context.Database.GetDbConnection();
    if (connection.State != System.Data.ConnectionState.Open) {
      await connection.OpenAsync(ct);
    }

    using var command = connection.CreateCommand();

    command.CommandText = "PRAGMA journal_mode=WAL;";
    await command.ExecuteNonQueryAsync(ct);

    command.CommandText = "PRAGMA synchronous=NORMAL;";
    await command.ExecuteNonQueryAsync(ct);

    // A negative cache_size is read as KiB rather than pages, so -65536 asks for 65536 KiB, which
    // is 64 MiB of page cache per connection.
    command.CommandText = "PRAGMA cache_size=-65536;";
    await command.ExecuteNonQueryAsync(ct);

    command.CommandText = "PRAGMA foreign_keys=ON;";
    await command.ExecuteNonQueryAsync(ct);

    command.CommandText = "PRAGMA temp_store=MEMORY;";
    await command.ExecuteNonQueryAsync(ct);

    command.CommandText = "PRAGMA optimize;";
    await command.ExecuteNonQueryAsync(ct);
  }

  public async Task<bool> HasExistingTablesAsync(DbContext context, CancellationToken ct = default) {
    try {
      var connection = context.Database.GetDbConnection();
      if (connection.State != System.Data.ConnectionState.Open) {
        await connection.OpenAsync(ct);
      }

      using var cmd = connection.CreateCommand();
      // Only the Accounts table is checked, so any database holding it counts as existing whatever
      // else is missing.
      cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Accounts';";
      var result = await cmd.ExecuteScalarAsync(ct);
      return Convert.ToInt32(result) > 0;
    } catch {
      return false;
    }
  }

  public async Task ClearStaleMigrationLockAsync(DbContext context, CancellationToken ct = default) {
    try {
      var connection = context.Database.GetDbConnection();
      if (connection.State != System.Data.ConnectionState.Open) {
        await connection.OpenAsync(ct);
      }

      using var checkCmd = connection.CreateCommand();
      checkCmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='__EFMigrationsLock';";
      var result = await checkCmd.ExecuteScalarAsync(ct);

      // The delete runs only when the lock table exists, since deleting from a missing table would
      // raise an error.
      if (Convert.ToInt32(result) > 0) {
        using var deleteCmd = connection.CreateCommand();
        deleteCmd.CommandText = "DELETE FROM __EFMigrationsLock;";
        await deleteCmd.ExecuteNonQueryAsync(ct);
      }
    } catch {
    }
  }

  public System.Data.Common.DbConnection CreateConnection(string connectionIdentifier) {
    return new SqliteConnection(BuildConnectionString(connectionIdentifier));
  }

  public Task<DatabaseConnectionTestResult> TestConnectionAsync(string connectionIdentifier, CancellationToken ct = default) {
    // The connection identifier is either a bare file path or a full connection string that folds the path into `Data Source=`.
    // Normalize to the file path so the file-existence check doesn't compare against the whole string.
    var dataSource = connectionIdentifier;
    // Any '=' marks a connection string. A bare path that contains '=' goes through the parser too
    // and keeps its raw value only if parsing throws.
    if (connectionIdentifier.Contains('=', StringComparison.Ordinal)) {
      try {
        dataSource = new SqliteConnectionStringBuilder(connectionIdentifier).DataSource;
      } catch {
        // Not a valid connection string — fall through and treat the value as a file path.
      }
    }

    // Reachable means only that the file exists. Nothing is opened and the password is not tried.
    return Task.FromResult(DatabaseConnectionTestResult.Reachable(
        !string.IsNullOrEmpty(dataSource) && File.Exists(dataSource)));
  }
}
