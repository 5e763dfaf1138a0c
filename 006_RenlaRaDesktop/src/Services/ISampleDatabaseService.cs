namespace RenlaRa.Desktop.Services;

/// <summary>
/// Deploys the sample database when needed and returns its writable path.
/// </summary>
public interface ISampleDatabaseService
{
    /// <summary>
    /// Ensures a writable sample database exists and returns its absolute path.
    /// </summary>
    Task<string> DeploySampleDatabaseAsync();
}
