/*
 * Code-behind for an invoice editor control that turns per-row button clicks into commands on the
 * editor's view model. Each of the four handlers takes the line item from the clicked button's
 * data context and the editor view model from this control's own, then passes the item to the
 * matching command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoiceEditorView : UserControl
{
    public InvoiceEditorView()
    {
        InitializeComponent();
    }

    private void OnEditLineItemClick(object? sender, RoutedEventArgs e)
    {
        // The line item comes from the button's DataContext. If the sender is not a Button or is
        // bound to anything else, the click is ignored.
        if (sender is not Button { DataContext: InvoiceLineItemViewModel item })
            return;

        // Without an editor view model on this control there is no command to call, so the handler
        // returns.
        if (DataContext is not InvoiceEditorViewModel vm)
            return;

        vm.EditLineItemCommand.Execute(item);
    }

    private void OnRemoveLineItemClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: InvoiceLineItemViewModel item })
            return;

        if (DataContext is not InvoiceEditorViewModel vm)
            return;

        vm.RemoveLineItemCommand.Execute(item);
    }

    private void OnMoveLineItemUpClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: InvoiceLineItemViewModel item })
            return;

        if (DataContext is not InvoiceEditorViewModel vm)
            return;

        vm.MoveLineItemUpCommand.Execute(item);
    }

    private void OnMoveLineItemDownClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: InvoiceLineItemViewModel item })
            return;

        if (DataContext is not InvoiceEditorViewModel vm)
            return;

        vm.MoveLineItemDownCommand.Execute(item);
    }
}
