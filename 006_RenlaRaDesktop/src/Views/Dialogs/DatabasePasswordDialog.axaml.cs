/*
 * Password dialog window that closes through its view model: Enter runs the confirm command and
 * Escape closes with false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Dialogs;

namespace RenlaRa.Desktop.Views.Dialogs;

public partial class DatabasePasswordDialog : Window
{
    public DatabasePasswordDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is DatabasePasswordDialogViewModel vm)
        {
            // The lambda reads DialogResult only when called, so the view model must set it before
            // invoking CloseAction.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter && DataContext is DatabasePasswordDialogViewModel vm)
        {
            // Enter is marked handled even when confirm cannot execute.
            if (vm.ConfirmCommand.CanExecute(null))
                vm.ConfirmCommand.Execute(null);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            // Escape needs no view model and always returns false.
            Close(false);
            e.Handled = true;
        }
        else
        {
            base.OnKeyDown(e);
        }
    }
}
