using RenlaRa.Application.Common.Models;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Factory for creating provider-specific services.
/// </summary>
public interface IDatabaseProviderFactory
{
    /// <summary>
    /// Gets the provider configuration for the specified provider.
    /// </summary>
    IDatabaseProviderConfiguration GetProviderConfiguration(DatabaseProvider provider);

    /// <summary>
    /// Gets the connection service for the specified provider.
    /// </summary>
    IDatabaseConnectionService GetConnectionService(DatabaseProvider provider);

    /// <summary>
    /// Gets the initialization service for the specified provider.
    /// </summary>
    IDatabaseInitializationService GetInitializationService(DatabaseProvider provider);

    /// <summary>
    /// Gets the backup provider for the specified provider.
    /// </summary>
    IDatabaseBackupProvider GetBackupProvider(DatabaseProvider provider);

    /// <summary>
    /// Gets the file blob store for the specified provider.
    /// </summary>
    IFileBlobStore GetFileBlobStore(DatabaseProvider provider);

    /// <summary>
    /// Gets or sets the currently active provider.
    /// </summary>
    DatabaseProvider ActiveProvider { get; set; }
}
