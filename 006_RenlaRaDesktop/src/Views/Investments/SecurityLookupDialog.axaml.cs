/*
 * Avalonia dialog window that closes with the view model's result when the view model requests it,
 * or with false when Escape is pressed.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class SecurityLookupDialog : Window
{
    public SecurityLookupDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is SecurityLookupDialogViewModel vm)
        {
            // The lambda reads DialogResult when it runs, so it returns whatever the view model
            // set just before closing.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(false);
            // Marking Escape handled and returning skips the base key handling.
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
