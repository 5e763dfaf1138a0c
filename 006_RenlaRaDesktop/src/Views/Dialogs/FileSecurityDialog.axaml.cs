/*
 * Avalonia dialog window that lets its view model close it with the view model's own result, and
 * closes it with false on Escape.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Dialogs;

namespace RenlaRa.Desktop.Views.Dialogs;

public partial class FileSecurityDialog : Window
{
    public FileSecurityDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is FileSecurityDialogViewModel vm)
        {
            // DialogResult is read when the view model calls CloseAction, not at assignment, so
            // later result changes take effect.
            vm.CloseAction = () => Close(vm.DialogResult);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(false);
            // Marking Escape handled and returning skips the base handler.
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }
}
