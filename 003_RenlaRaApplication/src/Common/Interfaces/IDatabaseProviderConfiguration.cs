using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Provider-specific database configuration.
/// </summary>
public interface IDatabaseProviderConfiguration
{
    /// <summary>
    /// Gets the provider name.
    /// </summary>
    string ProviderName { get; }

    /// <summary>
    /// Configures the DbContext options for this provider.
    /// </summary>
    void ConfigureDbContext(DbContextOptionsBuilder options, string connectionIdentifier);

    /// <summary>
    /// Builds a connection string from the connection identifier.
    /// </summary>
    string BuildConnectionString(string connectionIdentifier);

    /// <summary>
    /// Configures performance options on a newly opened connection.
    /// </summary>
    Task ConfigurePerformanceOptionsAsync(DbContext context, CancellationToken ct = default);

    /// <summary>
    /// Checks whether the database already contains tables.
    /// </summary>
    Task<bool> HasExistingTablesAsync(DbContext context, CancellationToken ct = default);

    /// <summary>
    /// Clears a stale migration lock left behind by an interrupted migration.
    /// </summary>
    Task ClearStaleMigrationLockAsync(DbContext context, CancellationToken ct = default);

    /// <summary>
    /// Creates a provider-specific connection for the connection identifier.
    /// </summary>
    DbConnection CreateConnection(string connectionIdentifier);

    /// <summary>
    /// Tests whether a connection can be made with the connection identifier.
    /// </summary>
    Task<DatabaseConnectionTestResult> TestConnectionAsync(string connectionIdentifier, CancellationToken ct = default);
}
