/*
 * Supplies the SQL Server specifics used by the data layer: the connection identifier is taken as
 * the connection string unchanged, EF Core is pointed at SQL Server with a named assembly holding
 * migrations, and helper queries detect existing tables, clear the migration lock table and test
 * reachability. The table check and lock clearing run on the DbContext's own connection and
 * swallow every error, so callers such as InitializeSchemaAsync carry on regardless.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Infrastructure.Data.SqlServer;

/// <summary>
/// SQL Server provider configuration.
/// Uses connection strings as database identifiers.
/// </summary>
public class SqlServerProviderConfiguration : IDatabaseProviderConfiguration
{
    public string ProviderName => "SqlServer";

    /// <summary>
    /// Configures DbContext for SQL Server.
    /// </summary>
    public void ConfigureDbContext(Microsoft.EntityFrameworkCore.DbContextOptionsBuilder options, string connectionIdentifier)
    {
        var connectionString = BuildConnectionString(connectionIdentifier);
        options.UseSqlServer(connectionString, sqlServerOptions =>
        {
            // Each EF command may run for up to 30 seconds.
            sqlServerOptions.CommandTimeout(30);
            // Migrations are looked up in this named assembly rather than in the one that defines
            // the DbContext.
            sqlServerOptions.MigrationsAssembly("RenlaRa.Infrastructure.Data.SqlServer");
        });
    }

    /// <summary>
    /// For SQL Server the identifier already is a connection string, so it passes through
    /// unchanged.
    /// </summary>
    public string BuildConnectionString(string connectionIdentifier)
    {
        return connectionIdentifier;
    }

    /// <summary>
    /// No performance settings are applied for this provider.
    /// </summary>
    public Task ConfigurePerformanceOptionsAsync(Microsoft.EntityFrameworkCore.DbContext context, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The Accounts table serves as the marker for an existing schema: true when it is found, false
    /// when it is absent or the query fails for any reason.
    /// </summary>
    public async Task<bool> HasExistingTablesAsync(Microsoft.EntityFrameworkCore.DbContext context, CancellationToken ct = default)
    {
        try
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(ct);

            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Accounts';";
            var result = await cmd.ExecuteScalarAsync(ct);
            return Convert.ToInt32(result) > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Removes all rows from __EFMigrationsLock when that table exists. Any failure is ignored, so
    /// the caller goes on to migrate either way.
    /// </summary>
    public async Task ClearStaleMigrationLockAsync(Microsoft.EntityFrameworkCore.DbContext context, CancellationToken ct = default)
    {
        try
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(ct);

            using var checkCmd = connection.CreateCommand();
            checkCmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '__EFMigrationsLock';";
            var result = await checkCmd.ExecuteScalarAsync(ct);
            if (Convert.ToInt32(result) > 0)
            {
                using var deleteCmd = connection.CreateCommand();
                deleteCmd.CommandText = "DELETE FROM __EFMigrationsLock;";
                await deleteCmd.ExecuteNonQueryAsync(ct);
            }
        }
        catch
        {
        }
    }

    public System.Data.Common.DbConnection CreateConnection(string connectionIdentifier)
    {
        var connectionString = BuildConnectionString(connectionIdentifier);
        return new SqlConnection(connectionString);
    }

    /// <summary>
    /// Connects to master with a 10-second timeout, so the server can be reached even when the
    /// target database does not exist yet. Any failure gives Unreachable with the exception
    /// message; otherwise Reachable, with true only when a catalog is named and DB_ID finds it.
    /// </summary>
    public async Task<DatabaseConnectionTestResult> TestConnectionAsync(string connectionIdentifier, CancellationToken ct = default)
    {
        try
        {
            var builder = new SqlConnectionStringBuilder(BuildConnectionString(connectionIdentifier));
            var databaseName = builder.InitialCatalog;
            builder.InitialCatalog = "master";
            builder.ConnectTimeout = 10;

            await using var connection = new SqlConnection(builder.ConnectionString);
            await connection.OpenAsync(ct);

            if (string.IsNullOrEmpty(databaseName))
                return DatabaseConnectionTestResult.Reachable(false);

            using var cmd = new SqlCommand("SELECT DB_ID(@dbName);", connection);
            cmd.Parameters.AddWithValue("@dbName", databaseName);
            var result = await cmd.ExecuteScalarAsync(ct);
            return DatabaseConnectionTestResult.Reachable(result != null && result != DBNull.Value);
        }
        catch (Exception ex)
        {
            return DatabaseConnectionTestResult.Unreachable(ex.Message);
        }
    }
}
