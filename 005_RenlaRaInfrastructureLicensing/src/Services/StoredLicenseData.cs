using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// License data kept on disk between runs.
/// </summary>
public sealed record StoredLicenseData
{
    public string LicenseKey { get; init; } = string.Empty;

    /// <summary>
    /// Signed certificate from the server, if the server activated the license.
    /// </summary>
    public string? Certificate { get; init; }

    public LicenseInfo LicenseInfo { get; init; } = new();
    public string MachineFingerprint { get; init; } = string.Empty;
    public DateTimeOffset? LastCheckIn { get; init; }
    public DateTimeOffset ActivatedAt { get; init; }
    public bool IsRevoked { get; init; }
}
