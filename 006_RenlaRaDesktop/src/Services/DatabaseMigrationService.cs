using System.Collections;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using Npgsql;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Migration;
using RenlaRa.Domain.Settings;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Services;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Copies a whole company file to a new database on any provider: the target database is created
/// with the provider's schema, every table of the model is copied row by row in foreign-key order,
/// and the attachment and statement files the rows point at are copied into the target's file
/// store. With a settings passphrase, the copied encrypted settings are re-encrypted with a key
/// derived from that passphrase, so they can be unlocked on any computer that opens the target.
/// </summary>
public class DatabaseMigrationService : IDatabaseMigrationService
{
    private const int BatchSize = 500;

    private readonly IDatabaseProviderFactory _providerFactory;
    private readonly IInstanceSettingsMigrator? _settingsMigrator;
    private readonly ILogger<DatabaseMigrationService> _logger;

    public DatabaseMigrationService(
        IDatabaseProviderFactory providerFactory,
        ILogger<DatabaseMigrationService> logger,
        IInstanceSettingsMigrator? settingsMigrator = null)
    {
        _providerFactory = providerFactory;
        _logger = logger;
        _settingsMigrator = settingsMigrator;
    }

    public async Task<DatabaseConnectionTestResult> TestTargetConnectionAsync(
        DatabaseConnectionInfo target,
        CancellationToken ct = default)
    {
        try
        {
            switch (target.Provider)
            {
                case DatabaseProvider.Sqlite:
                {
                    var path = target.FilePath ?? throw new InvalidOperationException("FilePath is required for SQLite.");
                    var directory = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (directory == null || !Directory.Exists(directory))
                    {
                        return DatabaseConnectionTestResult.Unreachable($"Folder '{directory}' does not exist.");
                    }
                    return DatabaseConnectionTestResult.Reachable(File.Exists(path) && new FileInfo(path).Length > 0);
                }
                case DatabaseProvider.SqlServer:
                {
                    // The catalog check runs against master, since the target database may not exist yet.
                    var builder = new SqlConnectionStringBuilder(target.BuildConnectionIdentifier()) { InitialCatalog = "master" };
                    await using var connection = new SqlConnection(builder.ConnectionString);
                    await connection.OpenAsync(ct);
                    await using var command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection);
                    command.Parameters.AddWithValue("@name", target.DatabaseName ?? string.Empty);
                    var count = Convert.ToInt32(await command.ExecuteScalarAsync(ct));
                    return DatabaseConnectionTestResult.Reachable(count > 0);
                }
                case DatabaseProvider.PostgreSql:
                {
                    var builder = new NpgsqlConnectionStringBuilder(target.BuildConnectionIdentifier()) { Database = "postgres" };
                    await using var connection = new NpgsqlConnection(builder.ConnectionString);
                    await connection.OpenAsync(ct);
                    await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM pg_database WHERE datname = @name", connection);
                    command.Parameters.AddWithValue("name", target.DatabaseName ?? string.Empty);
                    var count = Convert.ToInt64(await command.ExecuteScalarAsync(ct));
                    return DatabaseConnectionTestResult.Reachable(count > 0);
                }
                default:
                    return DatabaseConnectionTestResult.Unreachable($"Unsupported provider {target.Provider}.");
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return DatabaseConnectionTestResult.Unreachable(ex.Message);
        }
    }

    public async Task<MigrationResult> MigrateAsync(
        DatabaseConnectionInfo source,
        DatabaseConnectionInfo target,
        IProgress<MigrationProgress> progress,
        CancellationToken ct,
        string? settingsPassphrase = null)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var test = await TestTargetConnectionAsync(target, ct);
            if (!test.CanConnect)
            {
                return MigrationResult.Failed($"Could not connect to the target: {test.ErrorMessage}");
            }
            if (test.DatabaseExists)
            {
                return MigrationResult.Failed("The target database already exists. Choose a new database name or file.");
            }

            await using var sourceContext = CreateContext(source);
            await using var targetContext = CreateContext(target);
            sourceContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            targetContext.ChangeTracker.AutoDetectChangesEnabled = false;

            progress.Report(new MigrationProgress { CurrentTable = "Creating schema" });
            if (targetContext.Database.GetMigrations().Any())
                await targetContext.Database.MigrateAsync(ct);
            else
                await targetContext.Database.EnsureCreatedAsync(ct);

            // The settings row (name, base currency) is not part of the EF model; the target's
            // provider writes it as it does for a new file, so the target opens as a company file.
            var settings = await sourceContext.Database
                .SqlQueryRaw<DatabaseSettings>("SELECT * FROM DatabaseSettings").FirstAsync(ct);
            await _providerFactory.GetInitializationService(target.Provider)
                .CreateDatabaseSettingsAsync(target.BuildConnectionIdentifier(), settings, ct);

            var totalRows = 0;
            foreach (var entityType in OrderByDependencies(targetContext.Model))
            {
                ct.ThrowIfCancellationRequested();
                totalRows += await CopyTableAsync(sourceContext, targetContext, entityType, target.Provider, progress, ct);
            }

            if (!string.IsNullOrEmpty(settingsPassphrase))
            {
                await ProtectSettingsAsync(targetContext, settingsPassphrase, ct);
            }

            var blobs = await CopyBlobsAsync(sourceContext, source, target, ct);
            if (blobs.HasLoss)
            {
                return MigrationResult.Failed(
                    $"All rows were copied, but {blobs.FailedToWrite.Count} attachment file(s) could not be written to the target.");
            }

            _logger.LogInformation(
                "Migrated {Rows} rows from {Source} to {Target} in {Elapsed}; files copied {Copied}, already present {Present}, missing in source {Missing}",
                totalRows, source.DisplaySubtitle, target.DisplaySubtitle, stopwatch.Elapsed,
                blobs.Copied, blobs.AlreadyPresent, blobs.MissingFromSource.Count);
            return MigrationResult.Succeeded(totalRows, stopwatch.Elapsed);
        }
        catch (OperationCanceledException)
        {
            return MigrationResult.Failed("Migration was cancelled.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Migration from {Source} to {Target} failed", source.DisplaySubtitle, target.DisplaySubtitle);
            return MigrationResult.Failed(ex.GetBaseException().Message);
        }
    }

    private RenlaRaDbContext CreateContext(DatabaseConnectionInfo info)
    {
        var builder = new DbContextOptionsBuilder<RenlaRaDbContext>();
        _providerFactory.GetProviderConfiguration(info.Provider)
            .ConfigureDbContext(builder, info.BuildConnectionIdentifier());
        return new RenlaRaDbContext(builder.Options);
    }

    /// <summary>
    /// Root entity types with a table and a key, principals before dependents. Derived types are
    /// copied with their root; owned types travel inside their owner. A foreign-key cycle between
    /// tables is broken at the first type met.
    /// </summary>
    private static List<IEntityType> OrderByDependencies(IModel model)
    {
        var types = model.GetEntityTypes()
            .Where(e => e.BaseType == null && !e.IsOwned() && e.GetTableName() != null && e.FindPrimaryKey() != null)
            .ToList();
        var ordered = new List<IEntityType>();
        var visited = new HashSet<IEntityType>();
        var visiting = new HashSet<IEntityType>();

        void Visit(IEntityType type)
        {
            if (visited.Contains(type) || !visiting.Add(type))
            {
                return;
            }
            foreach (var fk in type.GetDerivedTypesInclusive().SelectMany(t => t.GetDeclaredForeignKeys()))
            {
                var principal = fk.PrincipalEntityType.GetRootType();
                if (principal != type && types.Contains(principal))
                {
                    Visit(principal);
                }
            }
            visiting.Remove(type);
            visited.Add(type);
            ordered.Add(type);
        }

        foreach (var type in types)
        {
            Visit(type);
        }
        return ordered;
    }

    private async Task<int> CopyTableAsync(
        RenlaRaDbContext sourceContext,
        RenlaRaDbContext targetContext,
        IEntityType entityType,
        DatabaseProvider targetProvider,
        IProgress<MigrationProgress> progress,
        CancellationToken ct)
    {
        var tableName = entityType.GetTableName()!;
        var rows = QuerySet(sourceContext, entityType);
        var total = rows.Count;
        progress.Report(new MigrationProgress { CurrentTable = tableName, TotalRows = total });
        if (total == 0)
        {
            return 0;
        }

        // A table that points at itself (a category under a parent category) is saved in one
        // batch, so EF can order parents before children.
        var selfReferencing = entityType.GetForeignKeys().Any(fk => fk.PrincipalEntityType.GetRootType() == entityType);
        var batchSize = selfReferencing ? int.MaxValue : BatchSize;

        var identityInsert = targetProvider == DatabaseProvider.SqlServer
            && entityType.FindPrimaryKey()!.Properties.Any(p => p.ValueGenerated == ValueGenerated.OnAdd && IsInteger(p.ClrType));
        var qualifiedTable = QuoteTable(entityType, targetProvider);

        var copied = 0;
        foreach (var batch in rows.Chunk(Math.Min(batchSize, total)))
        {
            foreach (var row in batch)
            {
                if (entityType.HasSharedClrType)
                    targetContext.Set<Dictionary<string, object>>(entityType.Name).Add((Dictionary<string, object>)row);
                else
                    targetContext.Add(row);
            }

            if (targetProvider == DatabaseProvider.PostgreSql)
            {
                // SQLite reads its DateTime values back with Kind=Unspecified; they were written in
                // UTC, and PostgreSQL's timestamp with time zone takes only UTC values.
                // EF compares DateTime values without their Kind and would keep the old value, so
                // the entity's own field (or property) is written.
                foreach (var entry in targetContext.ChangeTracker.Entries())
                {
                    foreach (var property in entry.Properties)
                    {
                        if (property.CurrentValue is not DateTime { Kind: DateTimeKind.Unspecified } value)
                            continue;
                        var utc = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                        if (property.Metadata.FieldInfo is { } field)
                            field.SetValue(entry.Entity, utc);
                        else
                            property.Metadata.PropertyInfo?.SetValue(entry.Entity, utc);
                    }
                }
            }

            if (identityInsert)
            {
                // Keys keep their source values, so SQL Server must accept explicit identity
                // values for the duration of this batch.
                await targetContext.Database.OpenConnectionAsync(ct);
                await using var transaction = await targetContext.Database.BeginTransactionAsync(ct);
                await targetContext.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT {qualifiedTable} ON", ct);
                await targetContext.SaveChangesAsync(ct);
                await targetContext.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT {qualifiedTable} OFF", ct);
                await transaction.CommitAsync(ct);
                await targetContext.Database.CloseConnectionAsync();
            }
            else
            {
                await targetContext.SaveChangesAsync(ct);
            }
            targetContext.ChangeTracker.Clear();

            copied += batch.Length;
            progress.Report(new MigrationProgress { CurrentTable = tableName, RowsCompleted = copied, TotalRows = total });
        }

        if (targetProvider == DatabaseProvider.PostgreSql)
        {
            await ResetPostgreSqlSequencesAsync(targetContext, entityType, ct);
        }

        return copied;
    }

    private static List<object> QuerySet(DbContext context, IEntityType entityType)
    {
        IEnumerable set = entityType.HasSharedClrType
            ? context.Set<Dictionary<string, object>>(entityType.Name)
            : (IEnumerable)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
                .MakeGenericMethod(entityType.ClrType)
                .Invoke(context, null)!;
        return set.Cast<object>().ToList();
    }

    /// <summary>
    /// Rows keep their source key values, so each identity sequence is moved past the highest key
    /// copied; otherwise the next insert in the new database would reuse a key.
    /// </summary>
    private static async Task ResetPostgreSqlSequencesAsync(DbContext context, IEntityType entityType, CancellationToken ct)
    {
        var table = StoreObjectIdentifier.Table(entityType.GetTableName()!, entityType.GetSchema());
        foreach (var property in entityType.FindPrimaryKey()!.Properties
                     .Where(p => p.ValueGenerated == ValueGenerated.OnAdd && IsInteger(p.ClrType)))
        {
            var column = property.GetColumnName(table);
            if (column == null)
            {
                continue;
            }
            // Names come from the EF model, never from user input.
            var qualified = QuoteTable(entityType, DatabaseProvider.PostgreSql);
            var sql = $"SELECT setval(pg_get_serial_sequence('{qualified.Replace("'", "''")}', '{column.Replace("'", "''")}'), " +
                      $"COALESCE(MAX(\"{column}\"), 1), MAX(\"{column}\") IS NOT NULL) FROM {qualified}";
            await context.Database.ExecuteSqlRawAsync(sql, ct);
        }
    }

    private static string QuoteTable(IEntityType entityType, DatabaseProvider provider)
    {
        var table = entityType.GetTableName()!;
        var schema = entityType.GetSchema();
        return provider switch
        {
            DatabaseProvider.SqlServer => schema == null ? $"[{table}]" : $"[{schema}].[{table}]",
            _ => schema == null ? $"\"{table}\"" : $"\"{schema}\".\"{table}\"",
        };
    }

    private static bool IsInteger(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        return t == typeof(int) || t == typeof(long) || t == typeof(short);
    }

    /// <summary>
    /// Re-encrypts the copied encrypted settings with a key derived from the passphrase and stores
    /// the passphrase verifier, replacing the copied setting rows.
    /// </summary>
    private async Task ProtectSettingsAsync(RenlaRaDbContext targetContext, string passphrase, CancellationToken ct)
    {
        if (_settingsMigrator == null)
        {
            return;
        }

        var settings = await targetContext.InstanceSettings.ToListAsync(ct);
        if (!settings.Any(s => s.IsEncrypted))
        {
            return;
        }

        var payload = _settingsMigrator.BuildPayload(
            settings.Select(s => new PcSettingRow(s.Category, s.Key, s.Value, s.ValueType, s.IsEncrypted)),
            passphrase);

        // Rows that are not instance-scoped are left as they were copied.
        var replaced = settings.Where(s => InstanceSettingScope.IsInstanceScoped(s.Category, s.Key)).ToList();
        targetContext.InstanceSettings.RemoveRange(replaced);
        targetContext.InstanceSettings.AddRange(payload.Settings);
        if (payload.SecretMeta != null)
        {
            targetContext.InstanceSecretMeta.RemoveRange(await targetContext.InstanceSecretMeta.ToListAsync(ct));
            targetContext.InstanceSecretMeta.Add(payload.SecretMeta);
        }
        await targetContext.SaveChangesAsync(ct);
        targetContext.ChangeTracker.Clear();

        if (payload.SecretsSkipped > 0)
        {
            _logger.LogWarning("{Count} encrypted setting(s) could not be decrypted on this computer and were not migrated",
                payload.SecretsSkipped);
        }
    }

    /// <summary>
    /// Copies the attachment, thumbnail and statement files the source rows reference.
    /// </summary>
    private async Task<BlobMaterializationResult> CopyBlobsAsync(
        RenlaRaDbContext sourceContext,
        DatabaseConnectionInfo source,
        DatabaseConnectionInfo target,
        CancellationToken ct)
    {
        var referenced = new List<BlobRef>();
        foreach (var attachment in await sourceContext.Attachments.Where(a => !a.IsDeleted).ToListAsync(ct))
        {
            referenced.Add(new BlobRef(attachment.ContentHash, attachment.FileExtension));
            if (!string.IsNullOrWhiteSpace(attachment.ThumbnailContentHash))
            {
                referenced.Add(new BlobRef(attachment.ThumbnailContentHash, ".jpg"));
            }
        }
        foreach (var statement in await sourceContext.Statements.Where(s => s.ContentHash != null).ToListAsync(ct))
        {
            referenced.Add(new BlobRef(statement.ContentHash!, Path.GetExtension(statement.FileName)));
        }

        return await new MigrationBlobMaterializer().MaterializeAsync(
            CreateBlobStore(source), CreateBlobStore(target), referenced, ct);
    }

    /// <summary>
    /// SQLite files keep their blobs on disk under the roaming RenlaRa/Attachments folder; server
    /// databases keep them in the database, cached under the local RenlaRa/cache folder.
    /// </summary>
    private IFileBlobStore CreateBlobStore(DatabaseConnectionInfo info)
    {
        if (info.Provider == DatabaseProvider.Sqlite)
        {
            return new LocalDiskFileStore(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenlaRa", "Attachments"));
        }

        var cacheRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaRa", "cache");
        return new DatabaseFileStore(() => CreateContext(info), cacheRoot);
    }
}
