/*
 * Wizard step that keeps no data and finishes saving at once.
 */
namespace RenlaRa.Desktop.ViewModels.Setup;

public class MarketplaceSetupStepViewModel : ViewModelBase, IWizardStep
{
    public MarketplaceSetupStepViewModel(WizardState state)
    {
    }

    public Task SaveStateAsync()
    {
        return Task.CompletedTask;
    }
}
