using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Detailed license status information
/// </summary>
public sealed record LicenseStatusDetails
{
    /// <summary>
    /// Current license status
    /// </summary>
    public LicenseStatus Status { get; init; }

    /// <summary>
    /// Current license tier
    /// </summary>
    public LicenseTier Tier { get; init; }

    /// <summary>
    /// License ID if present
    /// </summary>
    public string? LicenseId { get; init; }

    /// <summary>
    /// License expiration date
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>
    /// Days remaining until expiration
    /// </summary>
    public int? DaysRemaining { get; init; }

    /// <summary>
    /// Last successful check-in time
    /// </summary>
    public DateTimeOffset? LastCheckIn { get; init; }

    /// <summary>
    /// Whether check-in is overdue
    /// </summary>
    public bool IsCheckInOverdue { get; init; }

    /// <summary>
    /// Current machine name
    /// </summary>
    public string? MachineName { get; init; }

    /// <summary>
    /// Days remaining in grace period if offline
    /// </summary>
    public int? GracePeriodDaysRemaining { get; init; }
}
