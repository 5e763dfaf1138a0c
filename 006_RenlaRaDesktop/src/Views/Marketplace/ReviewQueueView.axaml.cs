/*
 * Avalonia window that binds a review-queue view model, loads its data, then shows itself modally
 * over an owner window until closed.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class ReviewQueueView : Window
{
    public ReviewQueueView()
    {
        InitializeComponent();
    }

    public static async Task ShowAsync(Window owner, ViewModels.Marketplace.ReviewQueueViewModel vm)
    {
        var dialog = new ReviewQueueView { DataContext = vm };
        // Register close action BEFORE LoadAsync so errors can close gracefully
        vm.OnClose = () => dialog.Close();
        await vm.LoadAsync();
        // Loading finishes before the window appears; this task completes only once the dialog
        // closes.
        await dialog.ShowDialog(owner);
    }
}
