/*
 * Window that hands closing to its view model: once the data context is that view model, its close
 * callback closes the window with the view model's result, while Escape cancels directly.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class UpdatePricesDialog : Window
{
    public UpdatePricesDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is UpdatePricesDialogViewModel vm)
        {
            // The lambda reads DialogResult when invoked, so the window returns whatever result
            // was set before CloseAction runs.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(false);
            // Marking the key handled and returning skips the base key handling for Escape.
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
