/*
 * Provides the PostgreSQL-specific operations the initialization code relies on: configuring EF
 * Core for Npgsql, creating connections, detecting an existing schema, clearing a leftover
 * migration lock and testing server reachability. The connection identifier is used unchanged as
 * the connection string. The probes return false or do nothing when they hit an error, and
 * TestConnectionAsync turns any exception into an Unreachable result.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using System.Data.Common;

namespace RenlaRa.Infrastructure.Data.PostgreSql;

/// <summary>
/// PostgreSQL provider configuration.
/// Uses Npgsql for connection management and EF Core migrations.
/// </summary>
public class PostgreSqlProviderConfiguration : IDatabaseProviderConfiguration
{
    #region Properties

    public string ProviderName => "PostgreSQL";

    #endregion

    #region Methods

    /// <summary>
    /// Sets a 30 second command timeout and names the assembly that EF Core searches for
    /// migrations.
    /// </summary>
    public void ConfigureDbContext(DbContextOptionsBuilder options, string connectionIdentifier)
    {
        var connString = BuildConnectionString(connectionIdentifier);
        options.UseNpgsql(connString, npgsqlOptions =>
        {
            npgsqlOptions.CommandTimeout(30);
            npgsqlOptions.MigrationsAssembly("RenlaRa.Infrastructure.Data.PostgreSql");
        });
    }

    /// <summary>
    /// No transformation: the identifier already is an Npgsql connection string.
    /// </summary>
    public string BuildConnectionString(string connectionIdentifier) => connectionIdentifier;

    /// <summary>
    /// Nothing to tune for PostgreSQL. InitializeSchemaAsync still calls this after migrating.
    /// </summary>
    public Task ConfigurePerformanceOptionsAsync(DbContext context, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Only the presence of public.Accounts counts as an existing schema. Any failure returns
    /// false, which makes InitializeSchemaAsync skip the baseline step and let migrations run from
    /// scratch.
    /// </summary>
    public async Task<bool> HasExistingTablesAsync(DbContext context, CancellationToken ct = default)
    {
        try
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(ct);
            }
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE table_name = 'Accounts' AND table_schema = 'public';";
            var result = await cmd.ExecuteScalarAsync(ct);
            return Convert.ToInt64(result) > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Runs before migrating and removes every row from __EFMigrationsLock, so a lock left by an
    /// interrupted run does not block MigrateAsync.
    /// </summary>
    public async Task ClearStaleMigrationLockAsync(DbContext context, CancellationToken ct = default)
    {
        try
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(ct);
            }

            await using var checkCmd = connection.CreateCommand();
            // Checking information_schema first avoids issuing a DELETE against a table that does
            // not exist.
            checkCmd.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE table_name = '__EFMigrationsLock' AND table_schema = 'public';";
            var lockTableExists = Convert.ToInt64(await checkCmd.ExecuteScalarAsync(ct)) > 0;
            if (!lockTableExists) return;

            await using var deleteCmd = connection.CreateCommand();
            deleteCmd.CommandText = @"DELETE FROM ""__EFMigrationsLock"";";
            await deleteCmd.ExecuteNonQueryAsync(ct);
        }
        catch
        {
            // No lock table or delete failed — this is fine, EF Core will handle it
        }
    }

    /// <summary>
    /// Returns an unopened connection that the caller must open and dispose.
    /// </summary>
    public DbConnection CreateConnection(string connectionIdentifier)
    {
        return new NpgsqlConnection(BuildConnectionString(connectionIdentifier));
    }

    /// <summary>
    /// Connects to the "postgres" maintenance database with a 10 second connect timeout, so the
    /// server can be reported reachable even when the target database does not exist yet.
    /// </summary>
    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(string connectionIdentifier, CancellationToken ct = default)
    {
        try
        {
            var connStringBuilder = new NpgsqlConnectionStringBuilder(BuildConnectionString(connectionIdentifier));
            var databaseName = connStringBuilder.Database;

            connStringBuilder.Database = "postgres";
            connStringBuilder.Timeout = 10;
            await using var connection = new NpgsqlConnection(connStringBuilder.ConnectionString);
            await connection.OpenAsync(ct);

            // Without a database name, only server reachability is reported, with databaseExists
            // false.
            if (string.IsNullOrEmpty(databaseName))
                return DatabaseConnectionTestResult.Reachable(databaseExists: false);

            await using var cmd = new NpgsqlCommand(@"SELECT 1 FROM pg_database WHERE datname = @dbName;", connection);
            cmd.Parameters.AddWithValue("@dbName", databaseName);
            var exists = await cmd.ExecuteScalarAsync(ct);
            return DatabaseConnectionTestResult.Reachable(databaseExists: exists != null);
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation, becomes an Unreachable result carrying the
            // exception message.
            return DatabaseConnectionTestResult.Unreachable(ex.Message);
        }
    }

    #endregion
}
