using RenlaRa.Infrastructure.Licensing.Configuration;
using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Implementation of IFeatureGateService for controlling feature access
/// </summary>
public sealed class FeatureGateService : IFeatureGateService
{
    private readonly ILicenseService _licenseService;

    public FeatureGateService(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    /// <inheritdoc />
    public bool IsFeatureEnabled(FeatureFlag flag)
    {
        // Always enabled features
        if ((flag & FeatureMatrix.AlwaysEnabled) == flag)
        {
            return true;
        }

        var enabledFeatures = GetEnabledFeatures();
        // A combined flag passes only when every bit in it is enabled.
        return (enabledFeatures & flag) == flag;
    }

    /// <inheritdoc />
    public FeatureFlag GetEnabledFeatures()
    {
        // The result is the union of the tier's features, the licence's stored flags and
        // AlwaysEnabled. Stored flags can only add features, never remove them.
        var tierFeatures = FeatureMatrix.GetFeaturesForTier(GetCurrentTier());
        var licenseInfo = _licenseService.GetCurrentLicenseInfo();

        var enabledFeatures = tierFeatures;

        // Add any explicitly stored feature flags from the license
        if (licenseInfo is not null)
        {
            enabledFeatures |= licenseInfo.Features;
        }

        // Always include basic features
        enabledFeatures |= FeatureMatrix.AlwaysEnabled;

        return enabledFeatures;
    }

    /// <inheritdoc />
    public LicenseTier GetCurrentTier()
    {
        return _licenseService.GetCurrentTier();
    }

    /// <inheritdoc />
    public LicenseTier? GetRequiredTier(FeatureFlag flag)
    {
        // Always enabled features don't require any license
        if ((flag & FeatureMatrix.AlwaysEnabled) == flag)
        {
            // Null means no licence is needed, which is different from needing the Personal tier.
            return null;
        }

        // Check which tier first includes this feature
        if ((FeatureMatrix.PersonalTierFeatures & flag) == flag)
        {
            return LicenseTier.Personal;
        }

        if ((FeatureMatrix.ProfessionalTierFeatures & flag) == flag)
        {
            return LicenseTier.Professional;
        }

        if ((FeatureMatrix.BusinessTierFeatures & flag) == flag)
        {
            return LicenseTier.Business;
        }

        // All remaining features require Enterprise
        return LicenseTier.Enterprise;
    }
}
