/*
 * Prepares a PostgreSQL database for the application and keeps its schema current.
 * CreateDatabaseSettingsAsync creates the database on the server if it is missing. It then writes
 * a settings table, the first settings row and an empty EF migrations history table, all over a
 * raw Npgsql connection. InitializeSchemaAsync resolves a scoped RenlaRaDbContext and clears a
 * leftover migration lock. When tables exist but no history rows do, it records every pending
 * migration as applied, then runs EF migrations. SeedDefaultCategoriesAsync sends create commands
 * through MediatR, parents before children, and the schema version methods work on the connection
 * string held in the path provider's CurrentPath.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.Data.PostgreSql;

/// <summary>
/// PostgreSQL-specific database initialization service.
/// </summary>
public class PostgreSqlDatabaseInitializationService : IDatabaseInitializationService
{
    #region Fields

    /// <summary>
    /// CurrentPath is used directly as an Npgsql connection string by GetSchemaVersionAsync and
    /// UpdateSchemaVersionAsync, and an empty value turns both into no-ops.
    /// </summary>
    private readonly IDatabasePathProvider _databasePathProvider;
    /// <summary>
    /// Each method that needs a DbContext or mediator opens its own scope, so those scoped services
    /// are disposed when the method returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IDatabaseProviderConfiguration _providerConfig;

    #endregion

    #region Constructor

    public PostgreSqlDatabaseInitializationService(
        IDatabasePathProvider databasePathProvider,
        IServiceScopeFactory serviceScopeFactory,
        IDatabaseProviderConfiguration providerConfig)
    {
        _databasePathProvider = databasePathProvider;
        _serviceScopeFactory = serviceScopeFactory;
        _providerConfig = providerConfig;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The identifier is used as the connection string. Calling this twice is harmless: IF NOT
    /// EXISTS and ON CONFLICT DO NOTHING keep an existing settings row with the same Id unchanged
    /// instead of overwriting it.
    /// </summary>
    public async Task CreateDatabaseSettingsAsync(string connectionIdentifier, DatabaseSettings settings, CancellationToken ct = default)
    {
        // Must run before the connection below is opened, because that connection names the target
        // database, which may not exist yet.
        await EnsureDatabaseExistsAsync(connectionIdentifier, ct);

        await using var connection = new NpgsqlConnection(connectionIdentifier);
        await connection.OpenAsync(ct);

        using (var cmd = new NpgsqlCommand(@"
            CREATE TABLE IF NOT EXISTS ""DatabaseSettings"" (
                ""Id"" VARCHAR(36) PRIMARY KEY,
                ""BaseCurrency"" VARCHAR(3) NOT NULL,
                ""CreatedByVersion"" VARCHAR(50) NOT NULL,
                ""CreatedAt"" VARCHAR(50) NOT NULL,
                ""SchemaVersion"" INTEGER NOT NULL,
                ""LastModifiedAt"" VARCHAR(50) NOT NULL,
                ""DisplayName"" VARCHAR(200),
                ""Description"" VARCHAR(500),
                ""HasBusinessData"" BOOLEAN NOT NULL,
                ""BusinessName"" VARCHAR(200)
            );", connection))
        {
            await cmd.ExecuteNonQueryAsync(ct);
        }

        using (var cmd = new NpgsqlCommand(@"
            INSERT INTO ""DatabaseSettings""
            (""Id"", ""BaseCurrency"", ""CreatedByVersion"", ""CreatedAt"", ""SchemaVersion"",
             ""LastModifiedAt"", ""DisplayName"", ""Description"", ""HasBusinessData"", ""BusinessName"")
            VALUES
            (@Id, @BaseCurrency, @CreatedByVersion, @CreatedAt, @SchemaVersion,
             @LastModifiedAt, @DisplayName, @Description, @HasBusinessData, @BusinessName)
            ON CONFLICT (""Id"") DO NOTHING;", connection))
        {
            // The Id is stored as text, and the timestamps as round-trip "O" format strings, to
            // fit the VARCHAR columns above.
            cmd.Parameters.AddWithValue("@Id", settings.Id.ToString());
            cmd.Parameters.AddWithValue("@BaseCurrency", settings.BaseCurrency);
            cmd.Parameters.AddWithValue("@CreatedByVersion", settings.CreatedByVersion);
            cmd.Parameters.AddWithValue("@CreatedAt", settings.CreatedAt.ToString("O"));
            cmd.Parameters.AddWithValue("@SchemaVersion", settings.SchemaVersion);
            cmd.Parameters.AddWithValue("@LastModifiedAt", settings.LastModifiedAt.ToString("O"));
            // Null optional fields are passed as DBNull.Value so they are stored as SQL NULL.
            cmd.Parameters.AddWithValue("@DisplayName", (object?)settings.DisplayName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Description", (object?)settings.Description ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@HasBusinessData", settings.HasBusinessData);
            cmd.Parameters.AddWithValue("@BusinessName", (object?)settings.BusinessName ?? DBNull.Value);
            await cmd.ExecuteNonQueryAsync(ct);
        }

        // Creating the history table empty matters for InitializeSchemaAsync: on a fresh database
        // there is no Accounts table, so no baseline is written, and MigrateAsync applies every
        // migration normally.
        using (var cmd = new NpgsqlCommand(@"
            CREATE TABLE IF NOT EXISTS ""__EFMigrationsHistory"" (
                ""MigrationId"" VARCHAR(150) PRIMARY KEY,
                ""ProductVersion"" VARCHAR(32) NOT NULL
            );", connection))
        {
            await cmd.ExecuteNonQueryAsync(ct);
        }
    }

    /// <summary>
    /// Order matters here: the stale lock is cleared before anything else so MigrateAsync is not
    /// blocked, and the baseline must be written before MigrateAsync reads the history.
    /// </summary>
    public async Task InitializeSchemaAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

        // Clear any stale migration lock left from a previous crash or failed migration
        await _providerConfig.ClearStaleMigrationLockAsync(dbContext, ct);

        var hasTables = await _providerConfig.HasExistingTablesAsync(dbContext, ct);
        var hasHistory = await HasMigrationHistoryAsync(dbContext, ct);

        // Example: an Accounts table exists but __EFMigrationsHistory is missing or empty, so the
        // schema was built without history. All migrations are marked applied so MigrateAsync does
        // not try to create tables that already exist.
        if (hasTables && !hasHistory)
        {
            await MarkAllMigrationsAsAppliedAsync(dbContext, ct);
        }

        // Applies whatever is still pending; after a baseline, only migrations added later than
        // the marked set would remain.
        await dbContext.Database.MigrateAsync(ct);

        await _providerConfig.ConfigurePerformanceOptionsAsync(dbContext, ct);
    }

    /// <summary>
    /// A missing history table counts as "no history" instead of throwing. Other failures propagate.
    /// </summary>
    private static async Task<bool> HasMigrationHistoryAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        try
        {
            // This is the DbContext's own connection. It is opened only if closed and is left open
            // for later calls in the same scope.
            var connection = dbContext.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync(ct);
            }
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT COUNT(*) FROM ""__EFMigrationsHistory"";";
            // COUNT(*) returns a bigint, hence the conversion to Int64.
            var count = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
            return count > 0;
        }
        catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.UndefinedTable)
        {
            // UndefinedTable is the SQLSTATE raised when __EFMigrationsHistory does not exist.
            return false;
        }
    }

    /// <summary>
    /// Writes a history row for each pending migration without running it, so EF treats the
    /// existing schema as already migrated.
    /// </summary>
    private static async Task MarkAllMigrationsAsAppliedAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        // Pending migrations are the migrations in the assembly minus those in history. Here the
        // history is empty, so the list holds every migration.
        var pendingMigrations = await dbContext.Database.GetPendingMigrationsAsync(ct);

        // Use the EF Core version as ProductVersion so it matches what MigrateAsync() expects
        var efVersion = typeof(DbContext).Assembly.GetName().Version?.ToString() ?? "10.0.0";

        var connection = dbContext.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
        {
            await connection.OpenAsync(ct);
        }

        // ON CONFLICT makes a repeated insert of the same MigrationId a no-op.
        foreach (var migrationId in pendingMigrations)
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = @"
                INSERT INTO ""__EFMigrationsHistory"" (""MigrationId"", ""ProductVersion"")
                VALUES (@id, @version)
                ON CONFLICT (""MigrationId"") DO NOTHING;";
            // Parameters are created through the generic DbCommand API because the connection is
            // typed as DbConnection.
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
    /// Parents are created in a first pass so their generated ids are known before any child is
    /// sent.
    /// </summary>
    public async Task SeedDefaultCategoriesAsync(IEnumerable<CategorySeedInfo> categories, CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        // Materialized because the list is enumerated twice, once for grouping and once for the
        // children.
        var list = categories.ToList();
        // Maps each parent name to the Guid returned when that parent was created.
        var parentIdMap = new Dictionary<string, Guid>();

        // Seed parents first (usage type inferred from children)
        var parentGroups = list.GroupBy(c => c.ParentName).ToList();
        foreach (var grouping in parentGroups)
        {
            var parentName = grouping.Key;
            if (parentIdMap.ContainsKey(parentName)) continue;

            var children = grouping.ToList();
            // The parent's Type is taken from the first child in its group.
            var type = children.First().Type;
            // If all children share one usage type, the parent gets that type. If the children
            // hold two different values, the count is 2 and the parent gets Either.
            var distinctUsageTypes = children.Select(c => c.UsageType).Distinct().ToList();
            var usageType = distinctUsageTypes.Count == 1
                ? distinctUsageTypes[0]
                : CategoryUsageType.Either;

            var request = new CreateCategoryRequest
            {
                Name = parentName,
                ParentId = null,
                Type = type,
                UsageType = usageType,
            };
            // The create command returns the new category's Guid, which is kept for the child
            // pass.
            var id = await mediator.Send(new CreateCategoryCommand(request), ct);
            parentIdMap[parentName] = id;
        }

        // Then seed children with their parent ID
        foreach (var cat in list)
        {
            if (!parentIdMap.TryGetValue(cat.ParentName, out var parentId))
                continue;
            var request = new CreateCategoryRequest
            {
                Name = cat.Name,
                ParentId = parentId,
                Type = cat.Type,
                UsageType = cat.UsageType,
            };
            // Children are created in input order, each under the id recorded for its ParentName.
            await mediator.Send(new CreateCategoryCommand(request), ct);
        }
    }

    /// <summary>
    /// Returns 0 when there is no current path, or when the settings table has no row, since
    /// ExecuteScalar then yields null. A missing table raises an error instead.
    /// </summary>
    public async Task<int> GetSchemaVersionAsync(CancellationToken ct = default)
    {
        var databasePath = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(databasePath)) return 0;

        await using var connection = new NpgsqlConnection(databasePath);
        await connection.OpenAsync(ct);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = @"SELECT ""SchemaVersion"" FROM ""DatabaseSettings"" LIMIT 1;";
        var result = await cmd.ExecuteScalarAsync(ct);
        return result != null ? Convert.ToInt32(result) : 0;
    }

    /// <summary>
    /// Runs pending migrations only, without the lock clearing and baseline step of
    /// InitializeSchemaAsync.
    /// </summary>
    public async Task MigrateToLatestAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
        await dbContext.Database.MigrateAsync(ct);
    }

    /// <summary>
    /// The UPDATE has no WHERE clause, so it sets the version and a round-trip UTC LastModifiedAt
    /// on every row of DatabaseSettings.
    /// </summary>
    public async Task UpdateSchemaVersionAsync(int version, CancellationToken ct = default)
    {
        var databasePath = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(databasePath)) return;

        await using var connection = new NpgsqlConnection(databasePath);
        await connection.OpenAsync(ct);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = @"UPDATE ""DatabaseSettings"" SET ""SchemaVersion"" = @version, ""LastModifiedAt"" = @now;";
        cmd.Parameters.AddWithValue("@version", version);
        cmd.Parameters.AddWithValue("@now", DateTime.UtcNow.ToString("O"));
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Connects to the server's "postgres" maintenance database with the same credentials, because
    /// the target database cannot be connected to before it exists.
    /// </summary>
    private static async Task EnsureDatabaseExistsAsync(string connectionString, CancellationToken ct)
    {
        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        var databaseName = builder.Database;

        // With no database name in the connection string, there is nothing to create.
        if (string.IsNullOrEmpty(databaseName))
            return;

        builder.Database = "postgres";
        await using var adminConnection = new NpgsqlConnection(builder.ConnectionString);
        await adminConnection.OpenAsync(ct);

        await using (var checkCmd = new NpgsqlCommand(@"SELECT 1 FROM pg_database WHERE datname = @dbName;", adminConnection))
        {
            checkCmd.Parameters.AddWithValue("@dbName", databaseName);
            var exists = await checkCmd.ExecuteScalarAsync(ct);

            // ExecuteScalar returns null when pg_database has no matching row.
            if (exists == null)
            {
                // CREATE DATABASE cannot take the name as a parameter, so it is double-quoted with
                // inner quotes doubled. For example, a"b becomes "a""b", and quoting keeps the
                // name's case.
                var safeName = databaseName.Replace("\"", "\"\"");
                await using (var createCmd = new NpgsqlCommand($@"CREATE DATABASE ""{safeName}"";", adminConnection))
                {
                    await createCmd.ExecuteNonQueryAsync(ct);
                }
            }
        }
    }

    #endregion
}
