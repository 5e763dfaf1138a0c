/*
 * Shows the budget wizard as a modal window bound to its view model, and closes it when the view
 * model reports cancellation or a created budget.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Budgets;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class BudgetWizardDialog : Window
{
    public BudgetWizardDialog()
    {
        InitializeComponent();
    }

    public static Task ShowAsync(Window owner, BudgetWizardViewModel viewModel)
    {
        var dialog = new BudgetWizardDialog
        {
            DataContext = viewModel
        };

        // These are captured first so that any handlers already assigned still run before the
        // wrapped versions close the window.
        var existingCancelled = viewModel.OnCancelled;
        var existingCreated = viewModel.OnBudgetCreated;

        viewModel.OnCancelled = () =>
        {
            existingCancelled?.Invoke();
            dialog.Close();
        };

        viewModel.OnBudgetCreated = (id) =>
        {
            existingCreated?.Invoke(id);
            dialog.Close();
        };

        // The returned task completes when the window closes.
        return dialog.ShowDialog(owner);
    }
}
