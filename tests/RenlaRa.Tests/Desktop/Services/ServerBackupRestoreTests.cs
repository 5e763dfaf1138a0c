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
        public List<(string Connection, string Path)> Restored { get; } = [];
        public string BackupFileExtension => ".bak";
        public bool ProducesServerSideBackup => true;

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
            var factory = Fake<IDatabaseProviderFactory>.Create(method => method == "GetBackupProvider" ? provider : null);
            factory.ActiveProvider = DatabaseProvider.SqlServer;
            var path = new DatabasePathProvider();
            path.SetPath("Server=127.0.0.1;Database=Books;User Id=sa;Password=secret;TrustServerCertificate=True");
            var service = new BackupService(Fake<IFileManagementService>.Create(), Fake<IDatabasePasswordProvider>.Create(),
                factory, path, NullLogger<BackupService>.Instance);

            Assert.True((await service.CreateBackupAsync(folder.FullName)).Success);
            var listed = Assert.Single(await service.GetBackupsAsync(folder.FullName));
            var result = await service.RestoreBackupAsync(listed.FilePath);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal((path.CurrentPath!, listed.FilePath), Assert.Single(provider.Restored));
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }
}
