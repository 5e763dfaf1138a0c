/*
 * Opens the budget wizard dialog whenever the current AnnualBudgetViewModel asks for it, moving
 * the WizardOpenRequested handler to each new DataContext and using the enclosing window as the
 * dialog's owner.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Budgets;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class AnnualBudgetView : UserControl
{
    private AnnualBudgetViewModel? _subscribedVm;

    public AnnualBudgetView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        // Unhook the previous view model so it can no longer open dialogs through this view.
        if (_subscribedVm is not null)
            _subscribedVm.WizardOpenRequested -= OnWizardOpenRequested;

        _subscribedVm = DataContext as AnnualBudgetViewModel;

        if (_subscribedVm is not null)
            _subscribedVm.WizardOpenRequested += OnWizardOpenRequested;
    }

    private async System.Threading.Tasks.Task OnWizardOpenRequested(BudgetWizardViewModel wizardVm)
    {
        // Without a Window top level, the request is dropped and nothing is shown.
        if (TopLevel.GetTopLevel(this) is Window owner)
            await BudgetWizardDialog.ShowAsync(owner, wizardVm);
    }
}
