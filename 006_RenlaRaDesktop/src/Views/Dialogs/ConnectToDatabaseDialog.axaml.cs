/*
 * Avalonia dialog window that hands its view model a callback for closing the window.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Dialogs;

namespace RenlaRa.Desktop.Views.Dialogs;

public partial class ConnectToDatabaseDialog : Window
{
    public ConnectToDatabaseDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Checked only on opening, so a DataContext of another type, or one set later, gets no
        // close callback.
        if (DataContext is ConnectToDatabaseDialogViewModel vm)
        {
            vm.OnClose = () => Close();
        }
    }
}
