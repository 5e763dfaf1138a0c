/*
 * Sets up and maintains a SQL Server database for the application. CreateDatabaseSettingsAsync
 * creates the target database if needed, then a DatabaseSettings table with one seeded row and an
 * empty __EFMigrationsHistory table, using raw ADO.NET on its own connection.
 * InitializeSchemaAsync and MigrateToLatestAsync run Entity Framework migrations through a scoped
 * RenlaRaDbContext, and InitializeSchemaAsync first has the provider configuration clear the
 * migration lock and check for existing tables. SeedDefaultCategoriesAsync sends create-category
 * commands through MediatR, parents before children. GetSchemaVersionAsync and
 * UpdateSchemaVersionAsync read and write the settings row through the connection string held by
 * the path provider.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;

namespace RenlaRa.Infrastructure.Data.SqlServer;

/// <summary>
/// SQL Server database initialization service.
/// </summary>
public class SqlServerDatabaseInitializationService : IDatabaseInitializationService
{
    /// <summary>
    /// Source of the current connection string; the version read and write methods return early
    /// when it is null or empty.
    /// </summary>
    private readonly IDatabasePathProvider _databasePathProvider;
    /// <summary>
    /// Each EF or MediatR operation creates its own scope, so the DbContext or mediator it resolves
    /// is disposed when that method returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Provider hooks called around migration: lock clearing, existing-table detection and
    /// post-migration tuning.
    /// </summary>
    private readonly IDatabaseProviderConfiguration _providerConfig;

    public SqlServerDatabaseInitializationService(
        IDatabasePathProvider databasePathProvider,
        IServiceScopeFactory serviceScopeFactory,
        IDatabaseProviderConfiguration providerConfig)
    {
        _databasePathProvider = databasePathProvider;
        _serviceScopeFactory = serviceScopeFactory;
        _providerConfig = providerConfig;
    }

    /// <summary>
    /// Can be called again on an existing database: both tables are created only if missing, and
    /// the row is inserted only if no row has the same Id. The connection identifier is used
    /// directly as a SQL Server connection string.
    /// </summary>
    public async Task CreateDatabaseSettingsAsync(
        string connectionIdentifier,
        DatabaseSettings settings,
        CancellationToken ct = default)
    {
        // Must run before opening the connection below, because that connection string names the
        // target catalog, which may not exist yet.
        await EnsureDatabaseExistsAsync(connectionIdentifier, ct);

        await using var connection = new SqlConnection(connectionIdentifier);
        await connection.OpenAsync(ct);

        // Timestamps are kept as NVARCHAR text rather than date columns; the insert below writes
        // them in round-trip format.
        using (var cmd = new SqlCommand(@"
            IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'DatabaseSettings')
            CREATE TABLE DatabaseSettings (
                Id NVARCHAR(36) PRIMARY KEY,
                BaseCurrency NVARCHAR(3) NOT NULL,
                CreatedByVersion NVARCHAR(50) NOT NULL,
                CreatedAt NVARCHAR(50) NOT NULL,
                SchemaVersion INT NOT NULL,
                LastModifiedAt NVARCHAR(50) NOT NULL,
                DisplayName NVARCHAR(200),
                Description NVARCHAR(500),
                HasBusinessData BIT NOT NULL,
                BusinessName NVARCHAR(200)
            );", connection))
        {
            await cmd.ExecuteNonQueryAsync(ct);
        }

        using (var cmd = new SqlCommand(@"
            IF NOT EXISTS (SELECT 1 FROM DatabaseSettings WHERE Id = @Id)
            INSERT INTO DatabaseSettings
            (Id, BaseCurrency, CreatedByVersion, CreatedAt, SchemaVersion,
             LastModifiedAt, DisplayName, Description, HasBusinessData, BusinessName)
            VALUES
            (@Id, @BaseCurrency, @CreatedByVersion, @CreatedAt, @SchemaVersion,
             @LastModifiedAt, @DisplayName, @Description, @HasBusinessData, @BusinessName);", connection))
        {
            // The Guid Id is stored as its 36-character string form, which fits the NVARCHAR(36)
            // key.
            cmd.Parameters.AddWithValue("@Id", settings.Id.ToString());
            cmd.Parameters.AddWithValue("@BaseCurrency", settings.BaseCurrency);
            cmd.Parameters.AddWithValue("@CreatedByVersion", settings.CreatedByVersion);
            // The "O" round-trip format keeps full tick precision and the time zone information in
            // the stored text.
            cmd.Parameters.AddWithValue("@CreatedAt", settings.CreatedAt.ToString("O"));
            cmd.Parameters.AddWithValue("@SchemaVersion", settings.SchemaVersion);
            cmd.Parameters.AddWithValue("@LastModifiedAt", settings.LastModifiedAt.ToString("O"));
            // Optional text fields map null to DBNull.Value, because a parameter whose value is a
            // C# null is not sent as SQL NULL.
            cmd.Parameters.AddWithValue("@DisplayName", (object?)settings.DisplayName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Description", (object?)settings.Description ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@HasBusinessData", settings.HasBusinessData);
            cmd.Parameters.AddWithValue("@BusinessName", (object?)settings.BusinessName ?? DBNull.Value);
            await cmd.ExecuteNonQueryAsync(ct);
        }

        // The history table is created empty, so HasMigrationHistoryAsync still reports no history
        // until migrations are recorded in it.
        using (var cmd = new SqlCommand(@"
            IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '__EFMigrationsHistory')
            CREATE TABLE __EFMigrationsHistory (
                MigrationId NVARCHAR(150) PRIMARY KEY,
                ProductVersion NVARCHAR(32) NOT NULL
            );", connection))
        {
            await cmd.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// The lock is cleared before anything else, and the table and history checks must run before
    /// MigrateAsync because they decide whether existing tables are first recorded as already
    /// migrated.
    /// </summary>
    public async Task InitializeSchemaAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

        await _providerConfig.ClearStaleMigrationLockAsync(dbContext, ct);

        var hasTables = await _providerConfig.HasExistingTablesAsync(dbContext, ct);
        var hasHistory = await HasMigrationHistoryAsync(dbContext, ct);

        // Tables present but no history rows: every pending migration is written to history as
        // applied, so MigrateAsync below does not run those migrations against tables that already
        // exist.
        if (hasTables && !hasHistory)
        {
            await MarkAllMigrationsAsAppliedAsync(dbContext, ct);
        }

        await dbContext.Database.MigrateAsync(ct);
        // Runs after migration; for SQL Server this call does nothing.
        await _providerConfig.ConfigurePerformanceOptionsAsync(dbContext, ct);
    }

    /// <summary>
    /// Returns true only when __EFMigrationsHistory holds at least one row. Any error, including
    /// the table not existing yet, yields false.
    /// </summary>
    private static async Task<bool> HasMigrationHistoryAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        try
        {
            // The context's own connection is opened if needed and not closed here, so later calls
            // on the same context find it open.
            var connection = dbContext.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(ct);

            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM __EFMigrationsHistory;";
            return Convert.ToInt32(await cmd.ExecuteScalarAsync(ct)) > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes each pending migration Id into the history table without running it, tagging the rows
    /// with the loaded EF Core assembly version; the fallback string is used only when that version
    /// is null. The IF NOT EXISTS guard skips Ids already recorded.
    /// </summary>
    private static async Task MarkAllMigrationsAsAppliedAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        var pendingMigrations = await dbContext.Database.GetPendingMigrationsAsync(ct);
        var efVersion = typeof(DbContext).Assembly.GetName().Version?.ToString() ?? "10.0.0";

        var connection = dbContext.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
            await connection.OpenAsync(ct);

        foreach (var migrationId in pendingMigrations)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = @"
                IF NOT EXISTS (SELECT 1 FROM __EFMigrationsHistory WHERE MigrationId = @id)
                INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES (@id, @version);";
            var idParam = cmd.CreateParameter();
            idParam.ParameterName = "@id";
            idParam.Value = migrationId;
            cmd.Parameters.Add(idParam);
            var versionParam = cmd.CreateParameter();
            versionParam.ParameterName = "@version";
            versionParam.Value = efVersion;
            cmd.Parameters.Add(versionParam);
            await cmd.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// Parents are created first, one per distinct ParentName, and their returned Guids are kept so
    /// each child can reference its parent. A parent's Type comes from the first entry in its
    /// group. Every input entry is then created as a child in input order; an empty input creates
    /// nothing.
    /// </summary>
    public async Task SeedDefaultCategoriesAsync(IEnumerable<CategorySeedInfo> categories, CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        var categoriesList = categories.ToList();

        var parentGroups = categoriesList
            .GroupBy(c => c.ParentName)
            .ToList();

        var createdParentIds = new Dictionary<string, Guid>();

        foreach (var parentGroup in parentGroups)
        {
            var parentName = parentGroup.Key;
            if (createdParentIds.ContainsKey(parentName))
                continue;

            var parentType = parentGroup.First().Type;
            var parentUsageTypes = parentGroup.Select(c => c.UsageType).Distinct().ToList();
            // A parent whose children mix usage types becomes Either; e.g. one Personal and one
            // Either child give two distinct values, so Either.
            var parentUsage = parentUsageTypes.Count == 1 ? parentUsageTypes[0] : Domain.Categorization.CategoryUsageType.Either;

            var parentRequest = new RenlaRa.Application.Categories.DTOs.CreateCategoryRequest
            {
                Name = parentName,
                ParentId = null,
                Type = parentType,
                UsageType = parentUsage
            };
            // The value returned by the command is stored as the new parent's Id for the child
            // loop.
            createdParentIds[parentName] = await mediator.Send(
                new RenlaRa.Application.Categories.Commands.CreateCategory.CreateCategoryCommand(parentRequest), ct);
        }

        foreach (var child in categoriesList)
        {
            // Children are matched to parents by name, so two entries with the same ParentName
            // share one parent category.
            if (!createdParentIds.TryGetValue(child.ParentName, out var parentId))
                continue;

            var childRequest = new RenlaRa.Application.Categories.DTOs.CreateCategoryRequest
            {
                Name = child.Name,
                ParentId = parentId,
                Type = child.Type,
                UsageType = child.UsageType
            };
            await mediator.Send(
                new RenlaRa.Application.Categories.Commands.CreateCategory.CreateCategoryCommand(childRequest), ct);
        }
    }

    /// <summary>
    /// Reads SchemaVersion from the first row returned; yields 0 when no connection string is set
    /// or DatabaseSettings has no rows, since ExecuteScalar then returns null.
    /// </summary>
    public async Task<int> GetSchemaVersionAsync(CancellationToken ct = default)
    {
        var connectionString = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(connectionString))
            return 0;

        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(ct);

        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT TOP 1 SchemaVersion FROM DatabaseSettings;";

        var result = await cmd.ExecuteScalarAsync(ct);
        return result != null ? Convert.ToInt32(result) : 0;
    }

    /// <summary>
    /// Applies pending migrations only, without the lock clearing or history backfill that
    /// InitializeSchemaAsync performs.
    /// </summary>
    public async Task MigrateToLatestAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
        await dbContext.Database.MigrateAsync(ct);
    }

    public async Task UpdateSchemaVersionAsync(int version, CancellationToken ct = default)
    {
        var connectionString = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(connectionString))
            return;

        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(ct);

        using var cmd = connection.CreateCommand();
        // No WHERE clause: every row in DatabaseSettings gets the new version and the current UTC
        // time in round-trip format.
        cmd.CommandText = @"UPDATE DatabaseSettings SET SchemaVersion = @version, LastModifiedAt = @now;";
        cmd.Parameters.AddWithValue("@version", version);
        cmd.Parameters.AddWithValue("@now", DateTime.UtcNow.ToString("O"));

        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Creates the database named in the connection string's Initial Catalog if it does not exist;
    /// when no catalog is named, nothing is done.
    /// </summary>
    private static async Task EnsureDatabaseExistsAsync(string connectionString, CancellationToken ct)
    {
        var builder = new SqlConnectionStringBuilder(connectionString);
        var databaseName = builder.InitialCatalog;
        if (string.IsNullOrEmpty(databaseName))
            return;

        // Connects to master because the target database cannot be opened before it exists.
        builder.InitialCatalog = "master";
        await using var masterConnection = new SqlConnection(builder.ConnectionString);
        await masterConnection.OpenAsync(ct);

        using var checkCmd = new SqlCommand("SELECT DB_ID(@dbName);", masterConnection);
        checkCmd.Parameters.AddWithValue("@dbName", databaseName);
        var result = await checkCmd.ExecuteScalarAsync(ct);

        // DB_ID returns SQL NULL for an unknown name, which arrives here as DBNull.Value.
        if (result == null || result == DBNull.Value)
        {
            // CREATE DATABASE cannot take the name as a parameter, so it is bracket-quoted with
            // each closing bracket doubled; a name a]b becomes [a]]b].
            using var createCmd = new SqlCommand($"CREATE DATABASE [{databaseName.Replace("]", "]]")}];", masterConnection);
            await createCmd.ExecuteNonQueryAsync(ct);
        }
    }
}
