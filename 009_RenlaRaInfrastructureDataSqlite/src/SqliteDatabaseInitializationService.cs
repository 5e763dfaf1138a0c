/*
 * Creates, migrates, versions and seeds SQLite databases for the application, combining raw
 * SqliteConnection commands with EF Core migrations run through a scoped RenlaRaDbContext. The raw
 * methods each build their own connection string from a path and, when one is set, the password
 * provider's password, opening the file in create, read-write or read-only mode as the task needs.
 * InitializeSchemaAsync reconciles the file's tables with __EFMigrationsHistory before migrating,
 * so databases created outside EF or interrupted mid-migration can still reach the latest schema.
 * Category seeding goes through MediatR commands, creating parents before children so every child
 * has a parent id.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.Data.Sqlite;

/// <summary>
/// SQLite-specific implementation of IDatabaseInitializationService.
/// </summary>
public class SqliteDatabaseInitializationService : IDatabaseInitializationService
{
    /// <summary>
    /// Supplies the path of the open database; GetSchemaVersionAsync and UpdateSchemaVersionAsync
    /// treat a null or empty path as no database open and return early.
    /// </summary>
    private readonly IDatabasePathProvider _databasePathProvider;
    /// <summary>
    /// Each schema, migration or seeding call creates its own scope, so the DbContext or mediator
    /// it resolves is disposed when that call ends.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IDatabaseProviderConfiguration _providerConfig;
    private readonly IDatabasePasswordProvider _passwordProvider;
    private readonly ILogger<SqliteDatabaseInitializationService> _logger;

    public SqliteDatabaseInitializationService(
        IDatabasePathProvider databasePathProvider,
        IServiceScopeFactory serviceScopeFactory,
        IDatabaseProviderConfiguration providerConfig,
        IDatabasePasswordProvider passwordProvider,
        ILogger<SqliteDatabaseInitializationService> logger)
    {
        _databasePathProvider = databasePathProvider;
        _serviceScopeFactory = serviceScopeFactory;
        _providerConfig = providerConfig;
        _passwordProvider = passwordProvider;
        _logger = logger;
    }

    public async Task CreateDatabaseSettingsAsync(
        string connectionIdentifier,
        DatabaseSettings settings,
        CancellationToken ct = default)
    {
        // ReadWriteCreate makes SQLite create the file when it is missing; connectionIdentifier is
        // used directly as the data source.
        var connectionStringBuilder = new SqliteConnectionStringBuilder
        {
            DataSource = connectionIdentifier,
            Mode = SqliteOpenMode.ReadWriteCreate
        };

        // The password is set only when the provider has one, so unprotected files open with a
        // plain connection string.
        if (_passwordProvider.HasPassword)
            connectionStringBuilder.Password = _passwordProvider.CurrentPassword;
        var connectionString = connectionStringBuilder.ToString();

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(ct);

        // Enable WAL mode for concurrent read access while writing
        using (var walCmd = connection.CreateCommand())
        {
            // SQLite stores WAL journal mode in the database file itself, so it stays in effect
            // for later connections and not just this one.
            walCmd.CommandText = "PRAGMA journal_mode=WAL;";
            await walCmd.ExecuteNonQueryAsync(ct);
        }
        
        // Create DatabaseSettings table
        using var createTableCommand = connection.CreateCommand();
        // IF NOT EXISTS lets this step run on a file that already holds the table;
        // IsPasswordProtected has a default so rows written without it read as 0.
        createTableCommand.CommandText = @"
            CREATE TABLE IF NOT EXISTS DatabaseSettings (
                Id TEXT PRIMARY KEY,
                BaseCurrency TEXT NOT NULL,
                CreatedByVersion TEXT NOT NULL,
                CreatedAt TEXT NOT NULL,
                SchemaVersion INTEGER NOT NULL,
                LastModifiedAt TEXT NOT NULL,
                DisplayName TEXT,
                Description TEXT,
                HasBusinessData INTEGER NOT NULL,
                BusinessName TEXT,
                IsPasswordProtected INTEGER NOT NULL DEFAULT 0
            );";
        await createTableCommand.ExecuteNonQueryAsync(ct);

        // Insert the settings record
        using var insertCommand = connection.CreateCommand();
        // The insert has no conflict clause, so calling this twice with the same settings Id fails
        // on the primary key after the table step has already run.
        insertCommand.CommandText = @"
            INSERT INTO DatabaseSettings
            (Id, BaseCurrency, CreatedByVersion, CreatedAt, SchemaVersion,
             LastModifiedAt, DisplayName, Description, HasBusinessData, BusinessName, IsPasswordProtected)
            VALUES
            ($Id, $BaseCurrency, $CreatedByVersion, $CreatedAt, $SchemaVersion,
             $LastModifiedAt, $DisplayName, $Description, $HasBusinessData, $BusinessName, $IsPasswordProtected);";
        insertCommand.Parameters.AddWithValue("$Id", settings.Id.ToString());
        insertCommand.Parameters.AddWithValue("$BaseCurrency", settings.BaseCurrency);
        insertCommand.Parameters.AddWithValue("$CreatedByVersion", settings.CreatedByVersion);
        // Dates are stored as round-trip ("O") text, which keeps full precision and the DateTime
        // kind in the TEXT columns.
        insertCommand.Parameters.AddWithValue("$CreatedAt", settings.CreatedAt.ToString("O"));
        insertCommand.Parameters.AddWithValue("$SchemaVersion", settings.SchemaVersion);
        insertCommand.Parameters.AddWithValue("$LastModifiedAt", settings.LastModifiedAt.ToString("O"));
        // Null optional strings are passed as DBNull.Value so the column is written as SQL NULL.
        insertCommand.Parameters.AddWithValue("$DisplayName", (object?)settings.DisplayName ?? DBNull.Value);
        insertCommand.Parameters.AddWithValue("$Description", (object?)settings.Description ?? DBNull.Value);
        // Booleans are written as 1 or 0 to fit the INTEGER columns.
        insertCommand.Parameters.AddWithValue("$HasBusinessData", settings.HasBusinessData ? 1 : 0);
        insertCommand.Parameters.AddWithValue("$BusinessName", (object?)settings.BusinessName ?? DBNull.Value);
        insertCommand.Parameters.AddWithValue("$IsPasswordProtected", settings.IsPasswordProtected ? 1 : 0);
        await insertCommand.ExecuteNonQueryAsync(ct);
        
        // Create __EFMigrationsHistory table
        using var createHistoryCommand = connection.CreateCommand();
        // Creating the empty history table here lets HasMigrationHistoryAsync count its rows
        // instead of taking its no-such-table path.
        createHistoryCommand.CommandText = @"
            CREATE TABLE IF NOT EXISTS __EFMigrationsHistory (
                MigrationId TEXT PRIMARY KEY,
                ProductVersion TEXT NOT NULL
            );";
        await createHistoryCommand.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Order matters: history must be reconciled before MigrateAsync, otherwise EF would try to
    /// create tables that already exist; performance options are applied only after migration
    /// succeeds.
    /// </summary>
    public async Task InitializeSchemaAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

        // Clear stale migration lock (defense-in-depth for crash/improper shutdown)
        await _providerConfig.ClearStaleMigrationLockAsync(dbContext, ct);

        // Handle existing databases: if tables exist but no migration history,
        // insert all pending migration records before running MigrateAsync.
        // This prevents "table already exists" errors from EF Core migrations.
        var hasTables = await _providerConfig.HasExistingTablesAsync(dbContext, ct);
        var hasMigrationHistory = await HasMigrationHistoryAsync(dbContext, ct);

        _logger.LogDebug("[InitializeSchema] hasTables={HasTables}, hasMigrationHistory={HasMigrationHistory}",
            hasTables, hasMigrationHistory);

        // Example: a file with tables but an empty or missing history gets every migration in code
        // recorded as applied, so MigrateAsync runs none of them; a file with no tables skips this
        // and migrates from scratch.
        if (hasTables && !hasMigrationHistory)
        {
            _logger.LogInformation("[InitializeSchema] Existing database detected - marking migrations as applied");

            // Mark all pending migrations as applied
            await MarkAllMigrationsAsAppliedAsync(dbContext, ct);
        }

        // Only SQLite error code 1 whose message mentions a duplicate column is caught; any other
        // failure propagates to the caller.
        try
        {
            await dbContext.Database.MigrateAsync(ct);
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 1 &&
            ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
        {
            // Migration was already partially applied (e.g., ALTER TABLE succeeded but
            // history record wasn't committed before a shutdown/crash). Insert the record for
            // the migration that failed so subsequent startups don't retry it, then migrate again.
            _logger.LogWarning(ex, "[InitializeSchema] Migration failed with duplicate column — marking the failed migration as applied and retrying");
            // Migrations apply in order, so the first still-pending one is the one that failed;
            // its column already exists, so recording it lets the next MigrateAsync skip it.
            // Example: with pending A and B and A's column already added, A is recorded and only B
            // runs.
            var failedMigration = (await dbContext.Database.GetPendingMigrationsAsync(ct)).FirstOrDefault();
            if (failedMigration != null)
            {
                // ProductVersion takes the EF Core assembly version, falling back to a fixed
                // string when the assembly reports none.
                var efVersion = typeof(DbContext).Assembly.GetName().Version?.ToString() ?? "10.0.0";
                // ExecuteSqlAsync turns the interpolated values into SQL parameters; INSERT OR
                // IGNORE keeps any existing row for that migration id.
                await dbContext.Database.ExecuteSqlAsync(
                    $"INSERT OR IGNORE INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ({failedMigration}, {efVersion});", ct);
            }
            // This retry sits outside any catch, so a second failure, including another duplicate
            // column, propagates.
            await dbContext.Database.MigrateAsync(ct);
        }

        // Configure performance-related database options (WAL mode for SQLite, etc.)
        await _providerConfig.ConfigurePerformanceOptionsAsync(dbContext, ct);

        _logger.LogDebug("[InitializeSchema] EF Core schema initialization completed successfully");
    }
    
    /// <summary>
    /// Returns true only if __EFMigrationsHistory has at least one row. An empty table or a missing
    /// table gives false; any other error propagates.
    /// </summary>
    private static async Task<bool> HasMigrationHistoryAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        try
        {
            const string sql = "SELECT COUNT(*) FROM __EFMigrationsHistory;";
            // Uses the context's own connection, opening it if needed and leaving it open, so this
            // check runs on the same connection EF uses for the steps that follow.
            var connection = dbContext.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(ct);
            using var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            var result = await cmd.ExecuteScalarAsync(ct);
            // COUNT(*) returns one row even for an empty table, so any count above zero means
            // history exists and zero gives false.
            return Convert.ToInt32(result) > 0;
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 1 &&
            ex.Message.Contains("no such table", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
    }
    
    /// <summary>
    /// Marks all pending migrations as applied in __EFMigrationsHistory.
    /// Used for existing databases created before migration history tracking.
    /// </summary>
    private static async Task MarkAllMigrationsAsAppliedAsync(RenlaRaDbContext dbContext, CancellationToken ct)
    {
        // Get all pending migrations (ones in code but not in DB history)
        var pendingMigrations = await dbContext.Database.GetPendingMigrationsAsync(ct);
        var efVersion = typeof(DbContext).Assembly.GetName().Version?.ToString() ?? "10.0.0";

        // Raw commands go through the context's connection, opened here if needed, rather than a
        // separate SqliteConnection.
        var connection = dbContext.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
            await connection.OpenAsync(ct);

        // Each pending id gets its own parameterized insert; INSERT OR IGNORE leaves ids already
        // in the table untouched, and an empty pending list writes nothing.
        foreach (var migrationId in pendingMigrations)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "INSERT OR IGNORE INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ($id, $version);";

            var idParam = cmd.CreateParameter();
            idParam.ParameterName = "$id";
            idParam.Value = migrationId;
            cmd.Parameters.Add(idParam);

            var versionParam = cmd.CreateParameter();
            versionParam.ParameterName = "$version";
            versionParam.Value = efVersion;
            cmd.Parameters.Add(versionParam);

            await cmd.ExecuteNonQueryAsync(ct);
        }
    }

    public async Task SeedDefaultCategoriesAsync(
        IEnumerable<CategorySeedInfo> categories,
        CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();

        // Two-pass: parents first, then children
        var parents = categories.ToList();
        // Groups the flat input by ParentName; each group yields one parent category, and its
        // entries become that parent's children.
        var grouped = parents
            .GroupBy(c => c.ParentName)
            .ToList();

        // First pass: create one parent category per distinct parent name
        var createdIds = new Dictionary<string, Guid>();
        foreach (var group in grouped)
        {
            var parentName = group.Key;
            if (createdIds.ContainsKey(parentName))
                continue;

            // The parent's Type comes from the first entry of its group only; other entries' types
            // do not affect it.
            var first = group.First();
            var type = first.Type;
            // Example: two entries with different usage types give a parent of Either; three
            // entries sharing one usage type give that type.
            var usageTypes = group.Select(c => c.UsageType).Distinct().ToList();
            // Use 'Either' if the subcategories differ in usage; otherwise the uniform value
            var usageType = usageTypes.Count == 1
                ? usageTypes[0]
                : CategoryUsageType.Either;

            var command = new CreateCategoryCommand(new CreateCategoryRequest
            {
                Name = parentName,
                ParentId = null,
                Type = type,
                UsageType = usageType
            });
            
            var result = await mediator.Send(command, ct);
            // Send returns the new category's Guid, which the second pass uses as ParentId for
            // each child in that group.
            createdIds[parentName] = result;
        }

        // Second pass: create child categories
        foreach (var cat in parents)
        {
            if (!createdIds.TryGetValue(cat.ParentName, out var parentId))
                continue; // parent wasn't created (avoid orphans)

            var command = new CreateCategoryCommand(new CreateCategoryRequest
            {
                Name = cat.Name,
                ParentId = parentId,
                Type = cat.Type,
                UsageType = cat.UsageType
            });

            // Children are created one command per entry, in input order.
            await mediator.Send(command, ct);
        }
    }

    public async Task<int> GetSchemaVersionAsync(CancellationToken ct = default)
    {
        var connectionIdentifier = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(connectionIdentifier))
            return 0; // No database open

        // ReadOnly mode does not create a missing file, so OpenAsync throws instead of creating an
        // empty database.
        var connectionStringBuilder = new SqliteConnectionStringBuilder
        {
            DataSource = connectionIdentifier,
            Mode = SqliteOpenMode.ReadOnly
        };

        if (_passwordProvider.HasPassword)
            connectionStringBuilder.Password = _passwordProvider.CurrentPassword;
        var connectionString = connectionStringBuilder.ToString();

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(ct);

        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT SchemaVersion FROM DatabaseSettings LIMIT 1;";
        var result = await cmd.ExecuteScalarAsync(ct);

        // With no settings row, ExecuteScalarAsync returns null and the result is 0, the same as
        // when no database is open.
        return result != null ? Convert.ToInt32(result) : 0;
    }

    public async Task MigrateToLatestAsync(CancellationToken ct = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
        // Runs pending migrations without the history reconciliation and duplicate-column recovery
        // that InitializeSchemaAsync performs.
        await dbContext.Database.MigrateAsync(ct);
    }

    public async Task UpdateSchemaVersionAsync(int version, CancellationToken ct = default)
    {
        var connectionIdentifier = _databasePathProvider.CurrentPath;
        if (string.IsNullOrEmpty(connectionIdentifier))
            return;

        // ReadWrite mode requires the file to exist already; unlike CreateDatabaseSettingsAsync it
        // never creates one.
        var connectionStringBuilder = new SqliteConnectionStringBuilder
        {
            DataSource = connectionIdentifier,
            Mode = SqliteOpenMode.ReadWrite
        };

        if (_passwordProvider.HasPassword)
            connectionStringBuilder.Password = _passwordProvider.CurrentPassword;
        var connectionString = connectionStringBuilder.ToString();

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(ct);

        using var cmd = connection.CreateCommand();
        // There is no WHERE clause, so every DatabaseSettings row gets the new version and a fresh
        // UTC timestamp in round-trip format.
        cmd.CommandText = "UPDATE DatabaseSettings SET SchemaVersion = $version, LastModifiedAt = $now;";
        cmd.Parameters.AddWithValue("$version", version);
        cmd.Parameters.AddWithValue("$now", DateTime.UtcNow.ToString("O"));
        await cmd.ExecuteNonQueryAsync(ct);
    }
}
