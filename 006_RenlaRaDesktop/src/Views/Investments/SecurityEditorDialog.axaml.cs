/*
 * Dialog window that its view model closes through a callback, returning the view model's result;
 * pressing Escape closes it with false instead.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.Views.Investments;

public partial class SecurityEditorDialog : Window
{
    public SecurityEditorDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is SecurityEditorViewModel vm)
        {
            // DialogResult is read when the callback runs, not when it is assigned, so the window
            // returns the latest result.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(false);
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
