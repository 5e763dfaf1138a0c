/*
 * Shows a connection-management view model in a modal Avalonia window and lets the model close
 * that window through a callback.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class ConnectionManagementView : Window
{
    public ConnectionManagementView()
    {
        InitializeComponent();
    }

    public static async Task ShowAsync(Window owner, ConnectionManagementViewModel vm)
    {
        var dialog = new ConnectionManagementView
        {
            DataContext = vm
        };

        vm.OnClose = () => dialog.Close();

        // Data loads before the window opens, and the returned task completes only after the
        // dialog closes.
        await vm.LoadAsync();

        await dialog.ShowDialog(owner);
    }
}
