/*
 * Shows the server credential prompt window and, once it opens, gives its view model a callback
 * that closes the window.
 */
using System;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dialogs;

public partial class ServerCredentialPromptDialog : Window
{
    public ServerCredentialPromptDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // If the DataContext is any other type, no callback is set and the view model cannot close
        // the window.
        if (DataContext is RenlaRa.Desktop.ViewModels.Dialogs.ServerCredentialPromptViewModel vm)
            vm.OnClose = () => Close();
    }
}
