/*
 * Runs BackupService against two backup providers declared here. One reports its backups at a path
 * on the server, and the other writes a real local dump. Each test backs up into a temporary
 * folder, lists or restores the result, and then checks what the provider was asked to restore. A
 * reply lambda routes GetBackupProvider to the chosen provider, and a DatabasePathProvider holds
 * the connection string that the service works on. The PostgreSQL restore test also tracks whether
 * the service closes the open database.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Infrastructure.Data.Services;
using Xunit;
using static RenlaRa.Tests.Desktop.ViewModels.SettingsAndGroupingTests;

namespace RenlaRa.Tests.Desktop.Services;

public class ServerBackupRestoreTests
{
    /// <summary>Stands in for SQL Server's provider: the server writes the backup into its own folder and restores from that path.</summary>
    private sealed class ServerSideProvider : IDatabaseBackupProvider
    {
        /// <summary>
        /// Records each connection and path handed to RestoreBackupAsync, in call order.
        /// </summary>
        public List<(string Connection, string Path)> Restored { get; } = [];
        public string BackupFileExtension => ".bak";
        public bool ProducesServerSideBackup => true;

        /// <summary>
        /// Writes no local file; the reported path lies under a server folder and the size is 4096.
        /// </summary>
        public Task<DatabaseBackupResult> CreateBackupAsync(string connectionIdentifier, string destinationPath, CancellationToken ct = default)
            => Task.FromResult(DatabaseBackupResult.Succeeded("/var/opt/mssql/backup/" + destinationPath, 4096));

        public Task<DatabaseBackupResult> RestoreBackupAsync(string connectionIdentifier, string backupFilePath, CancellationToken ct = default)
        {
            Restored.Add((connectionIdentifier, backupFilePath));
            return Task.FromResult(DatabaseBackupResult.Succeeded());
        }

        public Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default)
            => Task.FromResult(DatabaseBackupResult.Succeeded());
    }

    [Fact]
    public async Task A_listed_server_backup_is_restored_by_the_server_from_its_path()
    {
        var folder = Directory.CreateTempSubdirectory("renlara-server-backup-");
        try
        {
            var provider = new ServerSideProvider();
            // The reply lambda picks by member name: GetBackupProvider returns provider, and every
            // other member returns null.
            var factory = Fake<IDatabaseProviderFactory>.Create(method => method == "GetBackupProvider" ? provider : null);
            factory.ActiveProvider = DatabaseProvider.SqlServer;
            var path = new DatabasePathProvider();
            // This connection string becomes path.CurrentPath, which the final assertion expects
            // the provider to receive unchanged on restore.
            path.SetPath("Server=127.0.0.1;Database=Books;User Id=sa;Password=secret;TrustServerCertificate=True");
            var service = new BackupService(Fake<IFileManagementService>.Create(), Fake<IDatabasePasswordProvider>.Create(),
                factory, path, NullLogger<BackupService>.Instance);

            Assert.True((await service.CreateBackupAsync(folder.FullName)).Success);
            var listed = Assert.Single(await service.GetBackupsAsync(folder.FullName));
            // Restores from the path that the listing reported, not the path the backup call
            // returned.
            var result = await service.RestoreBackupAsync(listed.FilePath);

            Assert.True(result.Success, result.ErrorMessage);
            // Exactly one restore call, with the current connection and the listed path.
            Assert.Equal((path.CurrentPath!, listed.FilePath), Assert.Single(provider.Restored));
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }

    /// <summary>
    /// Used both as the connection set on the path provider and as the open file that the file
    /// service reports.
    /// </summary>
    private const string PostgreSqlDatabase = "Host=127.0.0.1;Port=5432;Database=books;Username=renlara;Password=renlara";

    /// <summary>Stands in for PostgreSQL's provider: the dump is written on this machine, zipped by the service, and read back to restore.</summary>
    private sealed class LocalDumpProvider : IDatabaseBackupProvider
    {
        public List<string> Restored { get; } = [];
        public string BackupFileExtension => ".dump";

        public async Task<DatabaseBackupResult> CreateBackupAsync(string connectionIdentifier, string destinationPath, CancellationToken ct = default)
        {
            // A size of 10 is the length of the text written.
            await File.WriteAllTextAsync(destinationPath, "books dump", ct);
            return DatabaseBackupResult.Succeeded(destinationPath, 10);
        }

        public async Task<DatabaseBackupResult> RestoreBackupAsync(string connectionIdentifier, string backupFilePath, CancellationToken ct = default)
        {
            // Keeps the restored file's content, so a test can check that the service handed back
            // the same dump after zipping it.
            Restored.Add(await File.ReadAllTextAsync(backupFilePath, ct));
            return DatabaseBackupResult.Succeeded();
        }

        public Task<DatabaseBackupResult> ValidateBackupPrerequisitesAsync(CancellationToken ct = default)
            => Task.FromResult(DatabaseBackupResult.Succeeded());
    }

    /// <summary>
    /// Builds a BackupService with PostgreSQL active; the factory returns the given provider for
    /// GetBackupProvider and the path provider holds PostgreSqlDatabase.
    /// </summary>
    private static BackupService PostgreSqlBackups(IDatabaseBackupProvider provider, IFileManagementService files)
    {
        var factory = Fake<IDatabaseProviderFactory>.Create(method => method == "GetBackupProvider" ? provider : null);
        factory.ActiveProvider = DatabaseProvider.PostgreSql;
        var path = new DatabasePathProvider();
        path.SetPath(PostgreSqlDatabase);
        return new BackupService(files, Fake<IDatabasePasswordProvider>.Create(), factory, path, NullLogger<BackupService>.Instance);
    }

    [Fact]
    public async Task A_PostgreSql_backup_is_listed_for_its_database()
    {
        var folder = Directory.CreateTempSubdirectory("renlara-pg-backup-");
        try
        {
            // CurrentFilePath reports the connection string, so the service sees the database as
            // the open file.
            var files = Fake<IFileManagementService>.Create(member => member == "get_CurrentFilePath" ? PostgreSqlDatabase : null);
            var service = PostgreSqlBackups(new LocalDumpProvider(), files);

            var made = await service.CreateBackupAsync(folder.FullName);

            Assert.True(made.Success, made.ErrorMessage);
            Assert.Equal(made.FilePath, Assert.Single(await service.GetBackupsAsync(folder.FullName)).FilePath);
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }

    [Fact]
    public async Task A_PostgreSql_backup_restores_with_the_database_left_open()
    {
        var folder = Directory.CreateTempSubdirectory("renlara-pg-restore-");
        try
        {
            // open becomes false only if the service calls CloseFileAsync.
            var open = true;
            Task<FileOperationResult> Close()
            {
                open = false;
                return Task.FromResult(FileOperationResult.Succeeded());
            }
            // OpenFileAsync always fails, so a restore that closed the database could not open it
            // again.
            var files = Fake<IFileManagementService>.Create(member => member switch
            {
                "get_CurrentFilePath" => open ? PostgreSqlDatabase : null,
                "CloseFileAsync" => Close(),
                // As the file service does for a connection string: it opens company files only.
                "OpenFileAsync" => Task.FromResult(FileOperationResult.Failed("File not found")),
                _ => null
            });
            var provider = new LocalDumpProvider();
            var service = PostgreSqlBackups(provider, files);
            var made = await service.CreateBackupAsync(folder.FullName);

            var result = await service.RestoreBackupAsync(made.FilePath!);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(["books dump"], provider.Restored);
            // The database is still open, so the restore finished without calling CloseFileAsync.
            Assert.True(open);
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }
}
