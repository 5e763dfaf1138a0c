/*
 * Window for changing the passphrase: once its view model arrives as data context, it gets a
 * callback that closes the window with the model's result, and Enter runs the change command while
 * Escape cancels.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Settings;

namespace RenlaRa.Desktop.Views.Settings;

public partial class ChangePassphraseDialog : Window
{
    public ChangePassphraseDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is ChangePassphraseDialogViewModel vm)
        {
            // DialogResult is read when the callback runs, so the value the view model sets just
            // before closing is returned.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter && DataContext is ChangePassphraseDialogViewModel vm)
        {
            if (vm.ChangeCommand.CanExecute(null))
            {
                vm.ChangeCommand.Execute(null);
            }
            // Enter is consumed even when the command cannot run.
            e.Handled = true;
            return;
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
