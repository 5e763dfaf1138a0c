using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Configuration;

/// <summary>
/// Static configuration mapping license tiers to available features.
/// </summary>
public static class FeatureMatrix
{
    /// <summary>
    /// Features always available (Core Features).
    /// </summary>
    public static readonly FeatureFlag AlwaysEnabled =
        FeatureFlag.DataExport |
        FeatureFlag.Backup;

    /// <summary>
    /// Features included in the Free tier.
    /// </summary>
    public static readonly FeatureFlag FreeTierFeatures = AlwaysEnabled;

    /// <summary>
    /// Features unlocked during trial (same as Professional).
    /// </summary>
    public static readonly FeatureFlag TrialTierFeatures = AlwaysEnabled |
        FeatureFlag.BankImport |
        FeatureFlag.Budgets |
        FeatureFlag.BillReminders |
        FeatureFlag.ScheduledTransactions |
        FeatureFlag.BasicReports |
        FeatureFlag.PlaidSync |
        FeatureFlag.CloudAI |
        FeatureFlag.PdfParsing |
        FeatureFlag.AdvancedReports |
        FeatureFlag.Invoicing |
        FeatureFlag.MileageTracking |
        FeatureFlag.InvestmentTracking |
        FeatureFlag.AmazonIntegration |
        FeatureFlag.QboMigration;

    /// <summary>
    /// Features included in the Personal tier.
    /// </summary>
    public static readonly FeatureFlag PersonalTierFeatures = AlwaysEnabled |
        FeatureFlag.BankImport |
        FeatureFlag.Budgets |
        FeatureFlag.BillReminders |
        FeatureFlag.ScheduledTransactions |
        FeatureFlag.BasicReports;

    /// <summary>
    /// Features included in the Professional tier.
    /// </summary>
    public static readonly FeatureFlag ProfessionalTierFeatures = PersonalTierFeatures |
        FeatureFlag.PlaidSync |
        FeatureFlag.CloudAI |
        FeatureFlag.PdfParsing |
        FeatureFlag.AdvancedReports |
        FeatureFlag.Invoicing |
        FeatureFlag.MileageTracking |
        FeatureFlag.InvestmentTracking |
        FeatureFlag.AmazonIntegration |
        FeatureFlag.QboMigration;

    /// <summary>
    /// Features included in the Business tier.
    /// </summary>
    public static readonly FeatureFlag BusinessTierFeatures = ProfessionalTierFeatures |
        FeatureFlag.MultiEntity |
        FeatureFlag.VendorManagement |
        FeatureFlag.CustomReports |
        FeatureFlag.BrokerageSync;

    /// <summary>
    /// Features included in the Enterprise tier.
    /// </summary>
    public static readonly FeatureFlag EnterpriseTierFeatures = BusinessTierFeatures |
        FeatureFlag.LocalAI |
        FeatureFlag.ApiAccess |
        FeatureFlag.Plugins |
        FeatureFlag.PrioritySupport |
        FeatureFlag.CustomBranding;

    /// <summary>
    /// Gets the feature flags for a specific tier.
    /// </summary>
    public static FeatureFlag GetFeaturesForTier(LicenseTier tier) => tier switch
    {
        LicenseTier.Free => FreeTierFeatures,
        LicenseTier.Trial => TrialTierFeatures,
        LicenseTier.Personal => PersonalTierFeatures,
        LicenseTier.Professional => ProfessionalTierFeatures,
        LicenseTier.Business => BusinessTierFeatures,
        LicenseTier.Enterprise => EnterpriseTierFeatures,
        _ => FreeTierFeatures
    };
}
