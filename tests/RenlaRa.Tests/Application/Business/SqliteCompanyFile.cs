/*
 * Creates a throwaway SQLite company file in a new temporary folder and builds a service provider
 * that puts the Application's handlers over the real data repositories, so tests run their
 * commands against real SQL. CreateAsync does the setup in a fixed order: write the settings, set
 * the path, build the schema, connect, then open the one scope that Mediator and Services both
 * read from. DisposeAsync undoes these steps in reverse and then deletes the folder.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Sqlite;

namespace RenlaRa.Tests.Application.Business;

/// <summary>
/// A new SQLite company file made as the Desktop's file service makes one, with the Application's
/// handlers over the Data part's repositories, for tests whose rule lives in a repository query.
/// </summary>
public sealed class SqliteCompanyFile : IAsyncDisposable
{
    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("renlara-app-");
    private ServiceProvider _provider = null!;
    private IServiceScope _scope = null!;

    /// <summary>
    /// Resolved from the single scope on each read, so every command a test sends shares that
    /// scope's scoped services. Reading it before CreateAsync has set the scope throws.
    /// </summary>
    public IMediator Mediator => _scope.ServiceProvider.GetRequiredService<IMediator>();
    public IServiceProvider Services => _scope.ServiceProvider;

    public static async Task<SqliteCompanyFile> CreateAsync()
    {
        var file = new SqliteCompanyFile();
        var services = new ServiceCollection().AddLogging()
            .AddSingleton<IDatabasePasswordProvider, NoPassword>()
            .AddSqliteProvider();
        services.AddInfrastructureDataWithDynamicPath();
        services.AddApplication();
        file._provider = services.BuildServiceProvider();

        var path = Path.Combine(file._folder.FullName, "Books.renlara");
        var init = file._provider.GetRequiredService<IDatabaseInitializationService>();
        await init.CreateDatabaseSettingsAsync(path, new DatabaseSettings { DisplayName = "Books", BaseCurrency = "USD" });
        // InitializeSchemaAsync takes no path, so the path provider must hold it before the schema
        // is built.
        file._provider.GetRequiredService<IDatabasePathProvider>().SetPath(path);
        await init.InitializeSchemaAsync();
        await file._provider.GetRequiredService<IDatabaseConnectionService>().ConnectAsync(path);
        file._scope = file._provider.CreateScope();
        return file;
    }

    public async ValueTask DisposeAsync()
    {
        _scope.Dispose();
        await _provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        await _provider.DisposeAsync();
        // Clears pooled connections that could still hold the database file open, so the folder
        // can be deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        _folder.Delete(recursive: true);
    }

    /// <summary>
    /// Starts with no password, so HasPassword stays false unless something calls SetPassword.
    /// </summary>
    private sealed class NoPassword : IDatabasePasswordProvider
    {
        public string? CurrentPassword { get; private set; }
        public bool HasPassword => CurrentPassword != null;
        public void SetPassword(string password) => CurrentPassword = password;
        public void ClearPassword() => CurrentPassword = null;
    }
}
