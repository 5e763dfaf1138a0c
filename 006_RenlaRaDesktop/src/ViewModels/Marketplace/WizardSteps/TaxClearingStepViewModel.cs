/*
 * Wizard step holding one flag, whether the marketplace acts as tax facilitator. The flag is read
 * from the shared MarketplaceWizardState on construction and written back by SaveStateAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Marketplace.WizardSteps;

public partial class TaxClearingStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MarketplaceWizardState _state;

    [ObservableProperty]
    private bool _isMarketplaceFacilitator = true;

    public TaxClearingStepViewModel(MarketplaceWizardState state)
    {
        _state = state;
        // Overwrites the true initializer with the saved value.
        IsMarketplaceFacilitator = state.IsMarketplaceFacilitator;
    }

    public Task SaveStateAsync()
    {
        _state.IsMarketplaceFacilitator = IsMarketplaceFacilitator;
        return Task.CompletedTask;
    }
}
