/*
 * Opens a modal cost window for the given view model, returning true only if the view model
 * signals completion before the window closes.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class ProductCostDialog : Window
{
    public ProductCostDialog() => InitializeComponent();

    public static async Task<bool> ShowAsync(
        Window owner,
        ProductCostDialogViewModel vm)
    {
        var saved = false;
        var dialog = new ProductCostDialog { DataContext = vm };

        vm.OnComplete = () => { saved = true; dialog.Close(); };
        vm.OnCancel   = () => dialog.Close();

        // Data loads before the window opens.
        await vm.LoadAsync();
        await dialog.ShowDialog(owner);
        return saved;
    }
}
