namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// Body of an activation request to the license server.
/// </summary>
public sealed record ActivationRequest
{
    public string LicenseKey { get; init; } = string.Empty;
    public MachineInfo MachineInfo { get; init; } = new();
    public string AppVersion { get; init; } = string.Empty;
}

/// <summary>
/// License server's answer to an activation request.
/// </summary>
public sealed record ActivationResponse
{
    public bool Success { get; init; }
    public string? Message { get; init; }
    public string? ErrorCode { get; init; }

    /// <summary>
    /// Signed license certificate; the license info is taken from it.
    /// </summary>
    public string? Certificate { get; init; }

    public LicenseInfo? LicenseInfo { get; init; }
    public DateTimeOffset? ActivatedAt { get; init; }
}

/// <summary>
/// Body of a check-in request to the license server.
/// </summary>
public sealed record CheckInRequest
{
    public string LicenseKey { get; init; } = string.Empty;
    public string MachineFingerprint { get; init; } = string.Empty;
    public string AppVersion { get; init; } = string.Empty;
    public DateTimeOffset? LastCheckIn { get; init; }
}

/// <summary>
/// License server's answer to a check-in.
/// </summary>
public sealed record CheckInResponse
{
    public bool Revoked { get; init; }
    public string? Certificate { get; init; }
    public LicenseInfo? LicenseInfo { get; init; }
}
