namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Provides access to the current database password.
/// </summary>
public interface IDatabasePasswordProvider
{
    /// <summary>
    /// Gets the current database password, if one has been set.
    /// </summary>
    string? CurrentPassword { get; }

    /// <summary>
    /// Indicates whether a password has been provided.
    /// </summary>
    bool HasPassword { get; }

    /// <summary>
    /// Sets the current password.
    /// </summary>
    void SetPassword(string password);

    /// <summary>
    /// Clears the current password.
    /// </summary>
    void ClearPassword();
}
