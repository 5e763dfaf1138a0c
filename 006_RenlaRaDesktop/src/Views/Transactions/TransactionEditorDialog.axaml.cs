/*
 * Connects the dialog's payee autocomplete and vendor selector to a TransactionEditorViewModel
 * when that view model becomes the data context. Control events are routed to view model methods,
 * and payee lookups run through the view model's search.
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
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Any other data context, including null, leaves the controls unwired.
        if (DataContext is TransactionEditorViewModel viewModel)
        {
            // Wire payee autocomplete up to the view model.
            var payeeInput = this.FindControl<Controls.PayeeAutocomplete>("PayeeInput");
            // A missing named control is skipped rather than failing.
            if (payeeInput is not null)
            {
                payeeInput.PayeeSelected += (s, suggestion) => viewModel.OnPayeeSelected(suggestion);
                payeeInput.PayeeAutoCreateRequested += async (s, payeeName) =>
                    await viewModel.AutoCreatePayeeAsync(payeeName);
                // The control's cancellation token is passed through unchanged to the view model
                // search.
                payeeInput.SearchFunc = async (query, ct) => await viewModel.SearchPayeesAsync(query, ct);
            }

            var vendorSelector = this.FindControl<Controls.VendorSelector>("VendorSelector");
            if (vendorSelector is not null)
            {
                // The event arguments are unpacked into separate parameters, including the 1099
                // eligibility flag.
                vendorSelector.VendorSelected += (s, args) =>
                    viewModel.OnVendorSelected(args.VendorId, args.VendorName, args.Is1099Eligible);
                vendorSelector.VendorCleared += (s, args) => viewModel.ClearVendor();
            }
        }
    }
}
