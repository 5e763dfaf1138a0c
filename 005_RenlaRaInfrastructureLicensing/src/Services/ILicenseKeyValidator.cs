using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Validates license keys and parses their contents.
/// </summary>
public interface ILicenseKeyValidator
{
    /// <summary>
    /// Validates a license key and extracts license information.
    /// </summary>
    /// <param name="licenseKey">The license key.</param>
    /// <returns>Validated license information, or null when the key does not validate.</returns>
    LicenseInfo? Validate(string licenseKey);

    /// <summary>
    /// Checks if a license key has valid format without full verification.
    /// </summary>
    bool IsValidFormat(string licenseKey);
}
