using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Service for checking feature availability based on license.
/// </summary>
public interface IFeatureGateService
{
    /// <summary>
    /// Checks whether a specific feature is enabled for current license.
    /// </summary>
    bool IsFeatureEnabled(FeatureFlag flag);

    /// <summary>
    /// Gets all enabled features for current license.
    /// </summary>
    FeatureFlag GetEnabledFeatures();

    /// <summary>
    /// Gets the current license tier.
    /// </summary>
    LicenseTier GetCurrentTier();

    /// <summary>
    /// Gets the minimum tier required for a feature.
    /// </summary>
    LicenseTier? GetRequiredTier(FeatureFlag flag);
}
