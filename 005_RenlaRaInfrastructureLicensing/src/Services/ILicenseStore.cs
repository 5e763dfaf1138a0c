namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Interface for secure license storage operations.
/// </summary>
public interface ILicenseStore
{
    /// <summary>
    /// Loads stored license data.
    /// </summary>
    Task<StoredLicenseData?> LoadAsync();

    /// <summary>
    /// Saves license data securely.
    /// </summary>
    Task SaveAsync(StoredLicenseData data);

    /// <summary>
    /// Deletes stored license data.
    /// </summary>
    Task ClearAsync();

    /// <summary>
    /// Checks if license data exists.
    /// </summary>
    bool Exists();
}
