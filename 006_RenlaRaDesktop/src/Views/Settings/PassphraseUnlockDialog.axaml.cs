/*
 * Window code-behind that hands its view model a way to close it with the model's result, and maps
 * Enter to the unlock command and Escape to closing with false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Settings;

namespace RenlaRa.Desktop.Views.Settings;

public partial class PassphraseUnlockDialog : Window
{
    public PassphraseUnlockDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is PassphraseUnlockDialogViewModel vm)
        {
            // DialogResult is read when CloseAction runs, not when the lambda is assigned.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (DataContext is PassphraseUnlockDialogViewModel vm)
            {
                if (vm.UnlockCommand.CanExecute(null))
                {
                    vm.UnlockCommand.Execute(null);
                }
                // Enter is consumed even when unlocking can't run; without a matching view model
                // it falls through to base handling.
                e.Handled = true;
                return;
            }
        }

        if (e.Key == Key.Escape)
        {
            Close(false);
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
