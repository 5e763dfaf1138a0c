namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// The terms of a license, as signed into a license key or a server certificate.
/// </summary>
public sealed record LicenseInfo
{
    /// <summary>
    /// License ID.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Licensed tier.
    /// </summary>
    public LicenseTier Tier { get; init; }

    /// <summary>
    /// Features granted beyond the tier's own.
    /// </summary>
    public FeatureFlag Features { get; init; }

    /// <summary>
    /// Expiration date; null for a perpetual license.
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>
    /// Number of machines the license may be activated on.
    /// </summary>
    public int MaxMachines { get; init; }

    /// <summary>
    /// Lowest app version the license covers; empty for no limit.
    /// </summary>
    public string? VersionFloor { get; init; }

    /// <summary>
    /// Highest app version the license covers; empty for no limit.
    /// </summary>
    public string? VersionCeiling { get; init; }
}
