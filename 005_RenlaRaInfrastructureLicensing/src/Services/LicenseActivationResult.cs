using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Result of license activation attempt
/// </summary>
public sealed record LicenseActivationResult
{
    /// <summary>
    /// Whether activation succeeded
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Human-readable message
    /// </summary>
    public string Message { get; init; }

    /// <summary>
    /// License information if activation succeeded
    /// </summary>
    public LicenseInfo? LicenseInfo { get; init; }

    /// <summary>
    /// Current license status after activation
    /// </summary>
    public LicenseStatus Status { get; init; }

    /// <summary>
    /// Error code if activation failed
    /// </summary>
    public string? ErrorCode { get; init; }
}
