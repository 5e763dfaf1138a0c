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
    Revoked,

    /// <summary>
    /// Same as <see cref="Valid"/>: the name the desktop's license views use.
    /// </summary>
    Active = Valid,

    /// <summary>
    /// Same as <see cref="Free"/>: the name the desktop's license status view uses.
    /// </summary>
    FreeTier = Free,

    /// <summary>
    /// Same as <see cref="Free"/>, which the license service reports when no license is stored.
    /// </summary>
    NoLicense = Free
}
