namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// Represents the current status of a license.
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// License is valid and all features are available.
    /// </summary>
    Valid,

    /// <summary>
    /// No license installed, running on trial period.
    /// </summary>
    Trial,

    /// <summary>
    /// License expired but core features continue working.
    /// </summary>
    GracePeriod,

    /// <summary>
    /// License expired, premium features disabled.
    /// </summary>
    Expired,

    /// <summary>
    /// Trial expired, running on free tier.
    /// </summary>
    Free,

    /// <summary>
    /// License was deactivated/revoked.
    /// </summary>
    Revoked
}
