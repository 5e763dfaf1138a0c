using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Sqlite;
using Xunit;

namespace RenlaRa.Tests.Data;

/// <summary>
/// Opening a company file whose last start stopped inside a migration: its columns were added but
/// its history row was not written.
/// </summary>
public sealed class SqliteStartupRecoveryTests
{
    [Fact]
    public async Task Start_after_a_half_applied_migration_still_runs_the_migrations_after_it()
    {
        var dir = Directory.CreateTempSubdirectory("renlara-data-");
        try
        {
            var services = new ServiceCollection().AddLogging()
                .AddSingleton<IDatabasePasswordProvider, NoPassword>()
                .AddSqliteProvider();
            services.AddInfrastructureDataWithDynamicPath();
            await using var provider = services.BuildServiceProvider();
            var init = provider.GetRequiredService<IDatabaseInitializationService>();
            var file = Path.Combine(dir.FullName, "Books.renlara");
            await init.CreateDatabaseSettingsAsync(file, new DatabaseSettings { DisplayName = "Books", BaseCurrency = "USD" });
            provider.GetRequiredService<IDatabasePathProvider>().SetPath(file);

            // Migrated up to the second-last migration, whose history row is then lost.
            using (var scope = provider.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
                var halfApplied = db.Database.GetMigrations().ToList()[^2];
                await db.GetService<IMigrator>().MigrateAsync(halfApplied);
                await db.Database.ExecuteSqlAsync($"DELETE FROM __EFMigrationsHistory WHERE MigrationId = {halfApplied}");
            }

            await init.InitializeSchemaAsync();

            // Every column the model maps exists, including those of the last migration.
            using (var scope = provider.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
                Assert.Empty(await db.Database.GetPendingMigrationsAsync());
                foreach (var table in db.Model.GetRelationalModel().Tables)
                    await db.Database.ExecuteSqlRawAsync(
                        $"SELECT {string.Join(", ", table.Columns.Select(c => $"\"{c.Name}\""))} FROM \"{table.Name}\" WHERE 1 = 0");
            }
        }
        finally
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            dir.Delete(recursive: true);
        }
    }

    private sealed class NoPassword : IDatabasePasswordProvider
    {
        public string? CurrentPassword { get; private set; }
        public bool HasPassword => CurrentPassword != null;
        public void SetPassword(string password) => CurrentPassword = password;
        public void ClearPassword() => CurrentPassword = null;
    }
}
