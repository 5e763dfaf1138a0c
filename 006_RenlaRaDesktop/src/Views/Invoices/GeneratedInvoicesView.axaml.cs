/*
 * Code-behind for an Avalonia control that loads its markup and, when an invoice card is pressed,
 * runs that card's view command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class GeneratedInvoicesView : UserControl
{
    public GeneratedInvoicesView()
    {
        InitializeComponent();
    }

    private void OnInvoiceCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses from anything other than a Border bound to an invoice item view model are
        // ignored.
        if (sender is Border border &&
            border.DataContext is GeneratedInvoiceItemViewModel viewModel)
        {
            viewModel.ViewCommand.Execute(null);
        }
    }
}
