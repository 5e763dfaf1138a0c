/*
 * Code-behind for an Avalonia control that turns a double-tap on the transactions grid into the
 * view model's edit command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class InvestmentTransactionsView : UserControl
{
    public InvestmentTransactionsView()
    {
        InitializeComponent();
    }

    private void TransactionsGrid_DoubleTapped(object? sender, TappedEventArgs e)
    {
        // Skips the command unless the view model is bound and a transaction is selected; the
        // command gets only that transaction's Id.
        if (DataContext is InvestmentTransactionsViewModel viewModel && viewModel.SelectedTransaction != null)
        {
            viewModel.OpenEditTransactionCommand.Execute(viewModel.SelectedTransaction.Id);
        }
    }
}
