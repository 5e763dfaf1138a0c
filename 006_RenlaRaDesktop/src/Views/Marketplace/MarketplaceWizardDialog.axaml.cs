/*
 * Opens a modal wizard window bound to a view model and resolves to the id the wizard completes
 * with, or null if it is cancelled or closed another way.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceWizardDialog : Window
{
    public MarketplaceWizardDialog()
    {
        InitializeComponent();
    }

    public static async Task<Guid?> ShowAsync(Window owner, MarketplaceWizardViewModel vm)
    {
        Guid? result = null;
        var dialog = new MarketplaceWizardDialog { DataContext = vm };

        // The id is stored before Close so that it is set when the awaited ShowDialog returns.
        vm.OnComplete = id =>
        {
            result = id;
            dialog.Close();
        };

        // Cancelling leaves result null.
        vm.OnCancel = () => dialog.Close();

        await dialog.ShowDialog(owner);
        return result;
    }
}
