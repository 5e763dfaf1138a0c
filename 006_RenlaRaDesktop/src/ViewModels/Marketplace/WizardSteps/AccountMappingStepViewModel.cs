/*
 * Wizard step that loads the dedicated-accounts choice from the shared wizard state and writes it
 * back only when SaveStateAsync runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Marketplace.WizardSteps;

public partial class AccountMappingStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MarketplaceWizardState _state;

    [ObservableProperty] private bool _createDedicatedAccounts = true;

    public AccountMappingStepViewModel(MarketplaceWizardState state)
    {
        _state = state;
        // The state's value overrides the field's default of true.
        CreateDedicatedAccounts = state.CreateDedicatedAccounts;
    }

    public Task SaveStateAsync()
    {
        _state.CreateDedicatedAccounts = CreateDedicatedAccounts;
        return Task.CompletedTask;
    }
}
