using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Domain.Chat;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Sqlite;
using Xunit;

namespace RenlaRa.Tests.Data;

/// <summary>
/// Repository reads against a new SQLite company file, made as the Desktop's file service makes one.
/// </summary>
public sealed class RepositoryReadTests
{
    [Fact]
    public async Task Chat_session_lookup_gives_the_creation_date()
    {
        await WithCompanyFileAsync(async services =>
        {
            var repository = services.GetRequiredService<IChatSessionRepository>();
            var session = ChatSession.Create("Budget questions", AIProvider.Claude);
            await Task.Delay(50);
            await repository.AddAsync(session);
            await services.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

            var lookup = Assert.Single(await repository.GetLookupAsync());

            Assert.NotEqual(session.LastMessageAt, session.CreatedAt);
            Assert.Equal(session.CreatedAt, lookup.CreatedAt);
        });
    }

    private static async Task WithCompanyFileAsync(Func<IServiceProvider, Task> body)
    {
        var folder = Directory.CreateTempSubdirectory("renlara-data-");
        var services = new ServiceCollection().AddLogging()
            .AddSingleton<IDatabasePasswordProvider, NoPassword>()
            .AddSqliteProvider();
        services.AddInfrastructureDataWithDynamicPath();
        await using var provider = services.BuildServiceProvider();
        try
        {
            var path = Path.Combine(folder.FullName, "Books.renlara");
            var init = provider.GetRequiredService<IDatabaseInitializationService>();
            await init.CreateDatabaseSettingsAsync(path, new DatabaseSettings { DisplayName = "Books", BaseCurrency = "USD" });
            provider.GetRequiredService<IDatabasePathProvider>().SetPath(path);
            await init.InitializeSchemaAsync();
            await provider.GetRequiredService<IDatabaseConnectionService>().ConnectAsync(path);
            using (var scope = provider.CreateScope())
                await body(scope.ServiceProvider);
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        }
        finally
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            folder.Delete(recursive: true);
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
