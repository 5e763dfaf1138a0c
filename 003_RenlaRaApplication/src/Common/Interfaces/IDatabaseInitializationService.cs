using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for database initialization and schema management.
/// </summary>
public interface IDatabaseInitializationService
{
    /// <summary>
    /// Creates the DatabaseSettings record for a new database.
    /// </summary>
    Task CreateDatabaseSettingsAsync(string connectionIdentifier, DatabaseSettings settings, CancellationToken ct = default);

    /// <summary>
    /// Creates the database schema.
    /// </summary>
    Task InitializeSchemaAsync(CancellationToken ct = default);

    /// <summary>
    /// Seeds the given default categories.
    /// </summary>
    Task SeedDefaultCategoriesAsync(IEnumerable<CategorySeedInfo> categories, CancellationToken ct = default);

    /// <summary>
    /// Gets the current schema version.
    /// </summary>
    Task<int> GetSchemaVersionAsync(CancellationToken ct = default);

    /// <summary>
    /// Migrates the schema to the latest version.
    /// </summary>
    Task MigrateToLatestAsync(CancellationToken ct = default);

    /// <summary>
    /// Stores the given schema version.
    /// </summary>
    Task UpdateSchemaVersionAsync(int version, CancellationToken ct = default);
}
