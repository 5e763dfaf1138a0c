/*
 * Routes per-row edit and remove button clicks to commands on the editor view model, passing the
 * clicked row's line item.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices
{
    public partial class RecurringInvoiceEditorView : UserControl
    {
        public RecurringInvoiceEditorView()
        {
            InitializeComponent();
        }

        private void OnEditLineItemClick(object? sender, RoutedEventArgs e)
        {
            // The button's DataContext is its row's line item and the control's is the editor; if
            // either pattern fails, the click is ignored.
            if (sender is Button { DataContext: RecurringInvoiceLineItemViewModel item })
            {
                if (DataContext is RecurringInvoiceEditorViewModel vm)
                {
                    vm.EditLineItemCommand.Execute(item);
                }
            }
        }

        /// <summary>
        /// Mirrors the edit handler, passing the row to the remove command.
        /// </summary>
        private void OnRemoveLineItemClick(object? sender, RoutedEventArgs e)
        {
            if (sender is Button { DataContext: RecurringInvoiceLineItemViewModel item })
            {
                if (DataContext is RecurringInvoiceEditorViewModel vm)
                {
                    vm.RemoveLineItemCommand.Execute(item);
                }
            }
        }
    }
}
