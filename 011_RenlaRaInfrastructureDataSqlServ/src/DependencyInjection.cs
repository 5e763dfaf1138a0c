/*
 * Registers the SQL Server implementations of the provider configuration, connection and
 * initialization interfaces as singletons, so the container shares one instance of each for its
 * lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.SqlServer;

public static class DependencyInjection
{
    public static IServiceCollection AddSqlServerProvider(this IServiceCollection services)
    {
        services.AddSingleton<IDatabaseProviderConfiguration, SqlServerProviderConfiguration>();
        services.AddSingleton<IDatabaseConnectionService, SqlServerDatabaseConnectionService>();
        services.AddSingleton<IDatabaseInitializationService, SqlServerDatabaseInitializationService>();
        return services;
    }
}
