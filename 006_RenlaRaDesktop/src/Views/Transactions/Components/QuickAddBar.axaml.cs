/*
 * Connects the quick-add bar to a QuickAddViewModel data context by subscribing to its focus
 * requests, relaying the payee autocomplete's selection and auto-create events to it, handing the
 * autocomplete the view model's search method, and routing Enter presses to it.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;
using System;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class QuickAddBar : UserControl
{
    public QuickAddBar()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        
        if (DataContext is QuickAddViewModel viewModel)
        {
            viewModel.FocusPayeeRequested += (s, args) => FocusPayeeInput();
            
            // TR-020: Wire payee autocomplete events
            var payeeControl = this.FindControl<PayeeAutocomplete>("PayeeInput");
            // If no control named PayeeInput is found, only the autocomplete wiring is skipped;
            // the focus subscription above stays in place.
            if (payeeControl != null)
            {
                payeeControl.PayeeSelected += (s, suggestion) => viewModel.OnPayeeSelected(suggestion);
                payeeControl.PayeeAutoCreateRequested += async (s, payeeName) => await viewModel.AutoCreatePayeeAsync(payeeName);
                
                // Set the search function
                payeeControl.SearchFunc = viewModel.SearchPayeesAsync;
            }
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key == Key.Enter)
        {
            // The Enter key is marked handled only when HandleEnterKey returns true; otherwise
            // routing of the event continues.
            if (DataContext is QuickAddViewModel viewModel && viewModel.HandleEnterKey())
            {
                e.Handled = true;
            }
        }
    }

    public void FocusPayeeInput()
    {
        var payeeControl = this.FindControl<PayeeAutocomplete>("PayeeInput");
        // The null-conditional call makes focusing a no-op when the autocomplete control is
        // absent.
        payeeControl?.FocusInput();
    }
}
