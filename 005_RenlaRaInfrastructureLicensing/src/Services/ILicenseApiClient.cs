using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Client for communicating with the license server API.
/// </summary>
public interface ILicenseApiClient
{
    /// <summary>
    /// Activates a license with the server.
    /// </summary>
    Task<ActivationResponse?> ActivateAsync(ActivationRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a license check-in with the server.
    /// </summary>
    Task<CheckInResponse?> CheckInAsync(CheckInRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deactivates a license on the server.
    /// </summary>
    Task<bool> DeactivateAsync(string licenseKey, string machineFingerprint, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if the license server is reachable.
    /// </summary>
    Task<bool> IsServerReachableAsync(CancellationToken cancellationToken = default);
}
