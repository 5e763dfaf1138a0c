using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Result of license validation
/// </summary>
public sealed record LicenseValidationResult
{
    /// <summary>
    /// Whether the license is valid for this operation
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Current license status
    /// </summary>
    public LicenseStatus Status { get; init; }

    /// <summary>
    /// Current license tier
    /// </summary>
    public LicenseTier Tier { get; init; }

    /// <summary>
    /// Parsed license information (if present)
    /// </summary>
    public LicenseInfo? LicenseInfo { get; init; }

    /// <summary>
    /// Human-readable message
    /// </summary>
    public string Message { get; init; }

    /// <summary>
    /// License expiration date
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>
    /// Days until expiration
    /// </summary>
    public int? DaysRemaining { get; init; }
}
