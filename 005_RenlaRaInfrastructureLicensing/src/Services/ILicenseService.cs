using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Core service for license management.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Activates a license.
    /// </summary>
    Task<LicenseActivationResult> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates the current license.
    /// </summary>
    Task<LicenseValidationResult> ValidateAsync();

    /// <summary>
    /// Performs a license check-in with the server.
    /// </summary>
    Task<bool> CheckInAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Deactivates the current license.
    /// </summary>
    Task<bool> DeactivateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current license tier.
    /// </summary>
    LicenseTier GetCurrentTier();

    /// <summary>
    /// Gets the current license status.
    /// </summary>
    LicenseStatus GetStatus();

    /// <summary>
    /// Gets information about the current license.
    /// </summary>
    LicenseInfo? GetCurrentLicenseInfo();

    /// <summary>
    /// Gets detailed status information for UI display.
    /// </summary>
    LicenseStatusDetails GetStatusDetails();

    /// <summary>
    /// Initializes the license service on application startup.
    /// </summary>
    Task InitializeAsync();
}
