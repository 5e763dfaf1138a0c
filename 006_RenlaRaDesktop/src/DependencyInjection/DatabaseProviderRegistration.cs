using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Logging;

namespace RenlaRa.Desktop.DependencyInjection;

/// <summary>
/// Desktop-side DI registration.
/// 
/// Registers the database provider factory, the password provider and the
/// services resolved from the active database provider.
/// </summary>
public static class DatabaseProviderRegistration
{
    public static IServiceCollection AddAllDatabaseProviders(this IServiceCollection services)
    {
        // Password Provider must be available to all database providers
        services.AddSingleton<IDatabasePasswordProvider, DatabasePasswordProvider>();

        // Provider Factory: exposes the services of the active provider to the application-level.
        services.AddSingleton<DatabaseProviderFactory>();
        // Forwards the interface to the same singleton, so both registrations share one factory
        // instance.
        services.AddSingleton<IDatabaseProviderFactory>(sp => sp.GetRequiredService<DatabaseProviderFactory>());

        // At runtime, the factory picks whichever impl
        // matches the active provider.
        services.AddSingleton<IDatabaseProviderConfiguration>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            // Resolved once as a singleton, so this captures whichever provider is active at first
            // resolution; a later provider switch does not replace it.
            return factory.GetProviderConfiguration(factory.ActiveProvider);
        });

        services.AddSingleton<IDatabaseConnectionService>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            return factory.GetConnectionService(factory.ActiveProvider);
        });

        services.AddSingleton<IDatabaseInitializationService>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            return factory.GetInitializationService(factory.ActiveProvider);
        });

        services.AddSingleton<IDatabaseBackupProvider>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            return factory.GetBackupProvider(factory.ActiveProvider);
        });

        // Transient, unlike the services above, so each resolution asks the factory again for the
        // currently active provider.
        services.AddTransient<IFileBlobStore>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            return factory.GetFileBlobStore(factory.ActiveProvider);
        });

        // Log provider
        services.AddSingleton<FileLogProvider>();
        // Transient so each resolution picks up the database path that is open at that moment.
        services.AddTransient<DatabaseLogProvider>(sp =>
        {
            var factory = sp.GetRequiredService<IDatabaseProviderFactory>();
            var dbPathProvider = sp.GetRequiredService<IDatabasePathProvider>();

            // Only checks for null; the selector below also rejects an empty path before getting
            // here.
            if (dbPathProvider.CurrentPath is null)
            {
                throw new InvalidOperationException("Cannot create a DatabaseLogProvider: no database is currently open.");
            }

            var dbConfig = factory.GetProviderConfiguration(factory.ActiveProvider);
            var path = dbPathProvider.CurrentPath;
            return new DatabaseLogProvider(dbConfig, path);
        });

        // Resolve the current log provider when a log provider is getting injected into another service
        services.AddTransient<ILogProvider>(sp =>
        {
            var dbPathProvider = sp.GetRequiredService<IDatabasePathProvider>();

            // The reader follows the writer: the database log sink writes only while a server
            // database is open, so a SQLite file (or no file) reads the log files.
            return !string.IsNullOrEmpty(dbPathProvider.CurrentPath) && sp.GetService<DatabaseLogSink>()?.IsActive == true
                ? sp.GetRequiredService<DatabaseLogProvider>()
                : sp.GetRequiredService<FileLogProvider>();
        });

        return services;
    }
}
