/*
 * Hosts a holding dialog window: when its view model arrives, the window gives it a close callback
 * returning its DialogResult, and Escape closes the window with false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class HoldingDialog : Window
{
    public HoldingDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is HoldingDialogViewModel vm)
        {
            // DialogResult is read when the callback runs, not when it is assigned.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(false);
            // Marking the key handled and returning skips the base key handling.
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }
}
