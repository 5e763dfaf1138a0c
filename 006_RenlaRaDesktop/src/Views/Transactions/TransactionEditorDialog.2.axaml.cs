/*
 * Connects the transaction editor view to its view model: once the DataContext is a
 * TransactionEditorViewModel, payee and vendor selector events are routed to view-model methods
 * and saved search text is put back into the filter box.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionEditorDialog : UserControl
{
    public TransactionEditorDialog()
    {
        InitializeComponent();

        // Wiring happens when DataContext changes, so the handlers reach whichever view model is
        // assigned later; any other DataContext type is ignored.
        this.DataContextChanged += (_, _) =>
        {
            if (DataContext is not TransactionEditorViewModel viewModel)
                return;

            if (PayeeSelector is not null)
            {
                PayeeSelector.PayeeSelected += (_, suggestion) => viewModel.OnPayeeSelected(suggestion);
                // A typed payee name with no match is handed to the view model, which creates the
                // payee asynchronously.
                PayeeSelector.PayeeNameNotFound += async (_, payeeName) => await viewModel.AutoCreatePayeeAsync(payeeName);
            }
            
            if (VendorSelector is not null)
            {
                VendorSelector.VendorSelected += (_, args) => viewModel.OnVendorSelected(args.VendorId, args.VendorName, args.Is1099Eligible);
                VendorSelector.VendorCleared += (_, _) => viewModel.ClearVendor();
            }

            // Restore text filter when navigating back to this page
            if (!string.IsNullOrEmpty(viewModel.SearchText))
            {
                FilterQueryBox.Text = viewModel.SearchText;
                // Refreshing re-applies the restored SearchText to the grouped list.
                viewModel.FilteredGroups.Refresh();
            }
        };
    }
}
