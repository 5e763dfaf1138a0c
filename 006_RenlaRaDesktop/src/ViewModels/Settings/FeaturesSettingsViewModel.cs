/*
 * Presents a set of feature toggles as observable boolean properties for a settings view, keeping
 * them in step with the settings service. The constructor copies each flag from the service into
 * the generated properties. After that, every property change is written straight back to the
 * service through the toolkit's generated change hooks. The service holds the shared state, so
 * there is no separate save step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class FeaturesSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The single source of the initial values and the target of every later change.
    /// </summary>
    private readonly IDesktopSettingsService _settingsService;

    /// <summary>
    /// Each underscore-prefixed field here produces a public property without the underscore, for
    /// example MileageEnabled. Its setter raises change notifications and calls the matching
    /// partial hook below.
    /// </summary>
    [ObservableProperty]
    bool _mileageEnabled;

    [ObservableProperty]
    bool _invoicesEnabled;

    [ObservableProperty]
    bool _investmentsEnabled;

    [ObservableProperty]
    bool _bankingEnabled;

    [ObservableProperty]
    bool _amazonEnabled;

    [ObservableProperty]
    bool _marketplacesEnabled;

    [ObservableProperty]
    bool _budgetsEnabled;

    [ObservableProperty]
    bool _scheduledEnabled;

    [ObservableProperty]
    bool _billsEnabled;

    [ObservableProperty]
    bool _subscriptionsEnabled;

    [ObservableProperty]
    bool _recategorizationEnabled;

    [ObservableProperty]
    bool _statementExtractorEnabled;

    [ObservableProperty]
    bool _showQboMigrationOption;

    [ObservableProperty]
    bool _multiProviderEnabled;

    public FeaturesSettingsViewModel(IDesktopSettingsService settingsService)
    {
        // This must be assigned before the property assignments, because those run the hooks that
        // dereference the service. Assigning it later would throw during construction.
        _settingsService = settingsService;

        // These assignments go through the generated setters, which skip unchanged values. A false
        // flag matches the field's default and triggers nothing, while a true flag fires its hook
        // and writes the same true back.
        MileageEnabled = settingsService.FeatureMileageEnabled;
        InvoicesEnabled = settingsService.FeatureInvoicesEnabled;
        InvestmentsEnabled = settingsService.FeatureInvestmentsEnabled;
        BankingEnabled = settingsService.FeatureBankingEnabled;
        AmazonEnabled = settingsService.FeatureAmazonEnabled;
        MarketplacesEnabled = settingsService.FeatureMarketplacesEnabled;
        BudgetsEnabled = settingsService.FeatureBudgetsEnabled;
        ScheduledEnabled = settingsService.FeatureScheduledEnabled;
        BillsEnabled = settingsService.FeatureBillsEnabled;
        SubscriptionsEnabled = settingsService.FeatureSubscriptionsEnabled;
        RecategorizationEnabled = settingsService.FeatureRecategorizationEnabled;
        StatementExtractorEnabled = settingsService.FeatureStatementExtractorEnabled;
        ShowQboMigrationOption = settingsService.ShowQboMigrationOption;
        MultiProviderEnabled = settingsService.FeatureMultiProviderEnabled;
    }

    /// <summary>
    /// Each hook runs after its backing field is set. A UI toggle therefore updates the service
    /// right away, and setting a property to its current value makes no service write.
    /// </summary>
    partial void OnMileageEnabledChanged(bool value) => _settingsService.FeatureMileageEnabled = value;
    partial void OnInvoicesEnabledChanged(bool value) => _settingsService.FeatureInvoicesEnabled = value;
    partial void OnInvestmentsEnabledChanged(bool value) => _settingsService.FeatureInvestmentsEnabled = value;
    partial void OnBankingEnabledChanged(bool value) => _settingsService.FeatureBankingEnabled = value;
    partial void OnAmazonEnabledChanged(bool value) => _settingsService.FeatureAmazonEnabled = value;
    partial void OnMarketplacesEnabledChanged(bool value) => _settingsService.FeatureMarketplacesEnabled = value;
    partial void OnBudgetsEnabledChanged(bool value) => _settingsService.FeatureBudgetsEnabled = value;
    partial void OnScheduledEnabledChanged(bool value) => _settingsService.FeatureScheduledEnabled = value;
    partial void OnBillsEnabledChanged(bool value) => _settingsService.FeatureBillsEnabled = value;
    partial void OnSubscriptionsEnabledChanged(bool value) => _settingsService.FeatureSubscriptionsEnabled = value;
    partial void OnRecategorizationEnabledChanged(bool value) => _settingsService.FeatureRecategorizationEnabled = value;
    partial void OnStatementExtractorEnabledChanged(bool value) => _settingsService.FeatureStatementExtractorEnabled = value;
    partial void OnShowQboMigrationOptionChanged(bool value) => _settingsService.ShowQboMigrationOption = value;
    partial void OnMultiProviderEnabledChanged(bool value) => _settingsService.FeatureMultiProviderEnabled = value;
}
