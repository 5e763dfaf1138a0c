/*
 * Hosts a dialog window that closes when its view model calls the close callback, passing on the
 * view model's DialogResult; pressing Escape closes it with false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class WalletConnectionDialog : Window
{
    public WalletConnectionDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is WalletConnectionDialogViewModel vm)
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
            // Escape is marked handled and skips base handling.
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
