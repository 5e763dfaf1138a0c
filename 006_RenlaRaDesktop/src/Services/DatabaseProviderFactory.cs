using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.PostgreSql;
using RenlaRa.Infrastructure.Data.Services;
using RenlaRa.Infrastructure.Data.Sqlite;
using RenlaRa.Infrastructure.Data.SqlServer;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Factory that creates the appropriate database services based on the selected provider.
/// </summary>
public class DatabaseProviderFactory : IDatabaseProviderFactory
{
    /// <summary>
    /// Builds every provider's services once, up front, so each getter below is a plain dictionary
    /// lookup and the same instance is returned on every call for a given provider.
    /// </summary>
    public DatabaseProviderFactory(
        IDatabasePathProvider pathProvider,
        IDatabasePasswordProvider passwordProvider,
        Microsoft.Extensions.DependencyInjection.IServiceScopeFactory scopeFactory,
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        // The logger must exist before the backup providers are built, because they receive this
        // same logger instance.
        _logger = loggerFactory.CreateLogger<DatabaseProviderFactory>();

        // Create SQLite configuration
        var sqliteConfig = new SqliteProviderConfiguration(passwordProvider);
        var sqlServerConfig = new SqlServerProviderConfiguration();
        var postgreSqlConfig = new PostgreSqlProviderConfiguration();

        // The SQLite config is shared with its initialization service and with the blob-store
        // context builder, so both see the same password provider.
        _configs[DatabaseProvider.Sqlite] = sqliteConfig;
        _configs[DatabaseProvider.SqlServer] = sqlServerConfig;
        _configs[DatabaseProvider.PostgreSql] = postgreSqlConfig;

        // Create SQLite connection service
        _connections[DatabaseProvider.Sqlite] = new SqliteDatabaseConnectionService(pathProvider, passwordProvider);

        // Create SQL Server connection service
        _connections[DatabaseProvider.SqlServer] = new SqlServerDatabaseConnectionService(pathProvider);

        // Create PostgreSQL connection service
        _connections[DatabaseProvider.PostgreSql] = new PostgreSqlDatabaseConnectionService(pathProvider);

        // Create SQLite initialization service
        _inits[DatabaseProvider.Sqlite] = new SqliteDatabaseInitializationService(
            pathProvider,
            scopeFactory,
            sqliteConfig,
            passwordProvider,
            loggerFactory.CreateLogger<SqliteDatabaseInitializationService>());

        // Create SQL Server initialization service
        _inits[DatabaseProvider.SqlServer] = new SqlServerDatabaseInitializationService(
            pathProvider,
            scopeFactory,
            sqlServerConfig);

        // Create PostgreSQL initialization service
        _inits[DatabaseProvider.PostgreSql] = new PostgreSqlDatabaseInitializationService(
            pathProvider,
            scopeFactory,
            postgreSqlConfig);

        // Create backup providers
        _backups[DatabaseProvider.Sqlite] = new SqliteBackupProvider(
            passwordProvider,
            _logger);

        // SQL Server and PostgreSQL backups take only the logger; only the SQLite backup provider
        // is handed the password provider.
        _backups[DatabaseProvider.SqlServer] = new SqlServerBackupProvider(
            _logger);

        _backups[DatabaseProvider.PostgreSql] = new PostgreSqlBackupProvider(
            _logger);

        // Create file blob stores.
        // SQLite: attachments live on local disk under the roaming AppData folder.
        // SQL Server / PostgreSQL: attachments live inside the same database, with
        //   LocalAppData\RenlaRa\cache used for cached files.
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Roaming AppData holds SQLite attachments while LocalAppData holds only the
        // server-database cache, so attachments follow the user profile but cached files stay on
        // the machine.
        var roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var sqliteAttachmentsRoot = Path.Combine(roamingAppData, "RenlaRa", "Attachments");
        var cacheRoot = Path.Combine(localAppData, "RenlaRa", "cache");

        // This store is rooted at one fixed folder, not at the open file's location, so every
        // SQLite file shares the same attachments root.
        _fileStores[DatabaseProvider.Sqlite] = new LocalDiskFileStore(sqliteAttachmentsRoot);

        // Runs on each call of the store's factory delegate rather than here, so the path and
        // connection settings are read when the store is used, not when the factory is built.
        RenlaRaDbContext BuildDbContext(DatabaseProvider p)
        {
            // Throws if no database is open, so a server blob store can only be used after a file
            // or database has been opened.
            var path = pathProvider.CurrentPath
                ?? throw new InvalidOperationException(
                    $"Cannot build a {p} file blob store: no database is currently open.");
            var builder = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<RenlaRaDbContext>();
            // Reuses the provider's own configuration, so the blob context connects the same way
            // as the main context for that provider.
            _configs[p].ConfigureDbContext(builder, path);
            // A new context is returned on every call; the store that invokes the delegate owns
            // it.
            return new RenlaRaDbContext(builder.Options);
        }

        // Both server providers share one cache root, so cached files from SQL Server and
        // PostgreSQL land in the same folder.
        _fileStores[DatabaseProvider.SqlServer] = new DatabaseFileStore(
            () => BuildDbContext(DatabaseProvider.SqlServer), cacheRoot);
        _fileStores[DatabaseProvider.PostgreSql] = new DatabaseFileStore(
            () => BuildDbContext(DatabaseProvider.PostgreSql), cacheRoot);

        _logger.LogInformation("DatabaseProviderFactory initialized with SQLite, SQL Server, and PostgreSQL providers");
    }

    /// <summary>
    /// The provider currently in use for the active file
    /// </summary>
    public DatabaseProvider ActiveProvider { get; set; } = DatabaseProvider.Sqlite;

    /// <summary>
    /// The getters throw ArgumentOutOfRangeException for any provider missing from these maps; all
    /// three providers are filled in the constructor.
    /// </summary>
    private readonly Dictionary<DatabaseProvider, IDatabaseProviderConfiguration> _configs = [];
    private readonly Dictionary<DatabaseProvider, IDatabaseConnectionService> _connections = [];
    private readonly Dictionary<DatabaseProvider, IDatabaseInitializationService> _inits = [];
    private readonly Dictionary<DatabaseProvider, IDatabaseBackupProvider> _backups = [];
    private readonly Dictionary<DatabaseProvider, IFileBlobStore> _fileStores = [];
    private readonly Microsoft.Extensions.Logging.ILogger<DatabaseProviderFactory> _logger;

    /// <summary>
    /// Gets the configuration for a specific provider
    /// </summary>
    public IDatabaseProviderConfiguration GetProviderConfiguration(DatabaseProvider provider)
        => _configs.TryGetValue(provider, out var c)
            ? c
            : throw new ArgumentOutOfRangeException(nameof(provider), $"No configuration registered for {provider}");

    /// <summary>
    /// Gets the connection service for a specific provider
    /// </summary>
    public IDatabaseConnectionService GetConnectionService(DatabaseProvider provider)
        => _connections.TryGetValue(provider, out var s)
            ? s
            : throw new ArgumentOutOfRangeException(nameof(provider), $"No connection service registered for {provider}");

    /// <summary>
    /// Gets the initialization service for a specific provider
    /// </summary>
    public IDatabaseInitializationService GetInitializationService(DatabaseProvider provider)
        => _inits.TryGetValue(provider, out var s)
            ? s
            : throw new ArgumentOutOfRangeException(nameof(provider), $"No initialization service registered for {provider}");

    /// <summary>
    /// Gets the backup provider for a specific provider
    /// </summary>
    public IDatabaseBackupProvider GetBackupProvider(DatabaseProvider provider)
        => _backups.TryGetValue(provider, out var b)
            ? b
            : throw new ArgumentOutOfRangeException(nameof(provider), $"No backup provider registered for {provider}");

    /// <summary>
    /// Gets the file blob store for a specific provider.
    /// SQLite: local disk.
    /// SQL Server / PostgreSQL: stored inside the same database.
    /// </summary>
    public IFileBlobStore GetFileBlobStore(DatabaseProvider provider)
        => _fileStores.TryGetValue(provider, out var s)
            ? s
            : throw new ArgumentOutOfRangeException(nameof(provider), $"No file store registered for {provider}");
}
