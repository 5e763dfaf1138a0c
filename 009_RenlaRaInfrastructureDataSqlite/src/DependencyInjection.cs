using Microsoft.Extensions.DependencyInjection;

using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Sqlite;

/// <summary>
/// Dependency injection extensions for SQLite provider
/// </summary>
public static class DependencyInjection
{
	/// <summary>
	/// Registers SQLite provider services
	/// </summary>
	public static IServiceCollection AddSqliteProvider(this IServiceCollection services)
	{
		// All three are singletons, so the connection service keeps one open connection and its
		// state for the whole process.
		services.AddSingleton<IDatabaseProviderConfiguration, SqliteProviderConfiguration>();
		services.AddSingleton<IDatabaseConnectionService, SqliteDatabaseConnectionService>();
		services.AddSingleton<IDatabaseInitializationService, SqliteDatabaseInitializationService>();

		return services;
	}
}
