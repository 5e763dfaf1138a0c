/*
 * Shows orphaned transfer references in a modal window, all pre-selected, and reports which
 * transaction ids the user chose to repair. ShowAsync builds the dialog from the DTOs, awaits
 * ShowDialog, then returns SelectedTransactionIds: a list after Repair (empty if nothing was
 * ticked) or null after Cancel or any other close. Each item's PropertyChanged event refreshes the
 * "N of M selected" text.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

namespace RenlaRa.Desktop.Dialogs;

public partial class OrphanedTransfersDialog : Window
{
    public OrphanedTransfersDialog()
    {
        InitializeComponent();
        // Bindings in the markup resolve against this window's own properties.
        DataContext = this;
    }

    /// <summary>
    /// Chains to the parameterless constructor so the controls exist before UpdateSelectedCount
    /// looks up SelectedCountBlock.
    /// </summary>
    public OrphanedTransfersDialog(IReadOnlyList<OrphanedTransferDto> orphaned) : this()
    {
        SummaryText = $"Found {orphaned.Count} orphaned transfer reference(s). " +
                      $"Repairing will unlink these so they display correctly.";
        
        foreach (var item in orphaned)
        {
            var orphanedItem = new OrphanedTransferItem
            {
                TransactionId = item.TransactionId,
                Date = item.Date,
                Payee = item.Payee,
                AccountName = item.AccountName,
                Amount = item.Amount,
                Problem = item.Problem,
                IsSelected = true
            };
            // Fires on any property change of the item, not only IsSelected, and recounts all
            // items each time.
            orphanedItem.PropertyChanged += (_, _) => UpdateSelectedCount();
            Items.Add(orphanedItem);
        }
        
        // The handlers only react to later changes, so this sets the initial text, e.g. 3 items
        // gives "3 of 3 selected".
        UpdateSelectedCount();
    }

    public ObservableCollection<OrphanedTransferItem> Items { get; } = new();
    public List<Guid>? SelectedTransactionIds { get; private set; }
    public string SummaryText { get; set; } = "";
    public string SelectedCountText { get; set; } = "0 selected";

    private void UpdateSelectedCount()
    {
        var count = Items.Count(i => i.IsSelected);
        SelectedCountText = $"{count} of {Items.Count} selected";
        // SelectedCountText raises no change notification, so the text block is updated directly
        // by name.
        var textBlock = this.FindControl<TextBlock>("SelectedCountBlock");
        if (textBlock != null)
        {
            textBlock.Text = SelectedCountText;
        }
    }

    private void OnSelectAllClick(object? sender, RoutedEventArgs e)
    {
        foreach (var item in Items)
            item.IsSelected = true;
    }

    private void OnDeselectAllClick(object? sender, RoutedEventArgs e)
    {
        foreach (var item in Items)
            item.IsSelected = false;
    }

    private void OnRepairClick(object? sender, RoutedEventArgs e)
    {
        SelectedTransactionIds = Items
            .Where(i => i.IsSelected)
            .Select(i => i.TransactionId)
            .ToList();
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        // Null tells the caller nothing is to be repaired, unlike an empty list from Repair.
        SelectedTransactionIds = null;
        Close();
    }

    public static async Task<List<Guid>?> ShowAsync(Window owner, IReadOnlyList<OrphanedTransferDto> orphaned)
    {
        var dialog = new OrphanedTransfersDialog(orphaned);
        await dialog.ShowDialog(owner);
        return dialog.SelectedTransactionIds;
    }
}
