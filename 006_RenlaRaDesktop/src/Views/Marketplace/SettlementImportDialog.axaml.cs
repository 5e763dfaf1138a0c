using System.Threading.Tasks;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class SettlementImportDialog : Window
{
    public SettlementImportDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Accounts are loaded before the window is shown, so the dialog never opens with an empty
    /// account list; the returned task completes only after the dialog closes.
    /// </summary>
    public static async Task ShowAsync(Window owner, SettlementImportViewModel vm)
    {
        var dialog = new SettlementImportDialog { DataContext = vm };

        // Each view-model outcome closes this dialog, so completion, cancel, review-queue and
        // ledger actions all end the modal. Handlers the caller set first still run before it.
        var onComplete = vm.OnComplete;
        var onCancel = vm.OnCancel;
        var onOpenReviewQueue = vm.OnOpenReviewQueue;
        var onViewInLedger = vm.OnViewInLedger;
        vm.OnComplete = () => { onComplete?.Invoke(); dialog.Close(); };
        vm.OnCancel = () => { onCancel?.Invoke(); dialog.Close(); };
        vm.OnOpenReviewQueue = () => { onOpenReviewQueue?.Invoke(); dialog.Close(); };
        vm.OnViewInLedger = () => { onViewInLedger?.Invoke(); dialog.Close(); };

        await vm.LoadAccountsAsync();
        await dialog.ShowDialog(owner);
    }
}
