using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// A page of a step-by-step wizard (setup, mortgage, marketplace). The wizard calls
/// SaveStateAsync before it leaves the page, so the page copies its entries into the shared state.
/// </summary>
public interface IWizardStep
{
    Task SaveStateAsync();
}
