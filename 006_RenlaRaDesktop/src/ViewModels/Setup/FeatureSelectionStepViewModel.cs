/*
 * Holds ten on/off feature choices for a setup wizard step, and each one mirrors a flag on the
 * shared WizardState. The constructor copies every flag from that state into an observable
 * property, so bound controls start from earlier choices. SaveStateAsync writes all ten back.
 * Changes stay local to this view model until SaveStateAsync runs, so leaving the step without
 * calling it drops them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Setup;

public partial class FeatureSelectionStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;

    /// <summary>
    /// The true initializers below are replaced in the constructor, so the starting value a user
    /// sees comes from WizardState and not from these defaults.
    /// </summary>
    [ObservableProperty]
    private bool _wantsMileageTracking = true;

    [ObservableProperty]
    private bool _wantsInvoicing = true;

    [ObservableProperty]
    private bool _wantsInvestments = true;

    [ObservableProperty]
    private bool _wantsBanking = true;

    [ObservableProperty]
    private bool _wantsAmazon = true;

    [ObservableProperty]
    private bool _wantsMarketplaces = true;

    [ObservableProperty]
    private bool _wantsBudgets = true;

    [ObservableProperty]
    private bool _wantsScheduledPayments = true;

    [ObservableProperty]
    private bool _wantsBills = true;

    [ObservableProperty]
    private bool _wantsSubscriptions = true;

    public FeatureSelectionStepViewModel(WizardState state)
    {
        _state = state;
        WantsMileageTracking = state.WantsMileageTracking;
        WantsInvoicing = state.WantsInvoicing;
        WantsInvestments = state.WantsInvestments;
        WantsBanking = state.WantsBanking;
        WantsAmazon = state.WantsAmazon;
        WantsMarketplaces = state.WantsMarketplaces;
        WantsBudgets = state.WantsBudgets;
        WantsScheduledPayments = state.WantsScheduledPayments;
        WantsBills = state.WantsBills;
        WantsSubscriptions = state.WantsSubscriptions;
    }

    /// <summary>
    /// Completes synchronously. A new flag must be copied both here and in the constructor, or it
    /// won't survive leaving and reopening the step.
    /// </summary>
    public Task SaveStateAsync()
    {
        _state.WantsMileageTracking = WantsMileageTracking;
        _state.WantsInvoicing = WantsInvoicing;
        _state.WantsInvestments = WantsInvestments;
        _state.WantsBanking = WantsBanking;
        _state.WantsAmazon = WantsAmazon;
        _state.WantsMarketplaces = WantsMarketplaces;
        _state.WantsBudgets = WantsBudgets;
        _state.WantsScheduledPayments = WantsScheduledPayments;
        _state.WantsBills = WantsBills;
        _state.WantsSubscriptions = WantsSubscriptions;
        return Task.CompletedTask;
    }
}
