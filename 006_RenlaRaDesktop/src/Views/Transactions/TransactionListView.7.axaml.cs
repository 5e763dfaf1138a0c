using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    /// <summary>
    /// Handles clicking anywhere on a transaction row (except the confidence icon).
    /// </summary>
    private void OnRowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Border border) return;

        // Ignore clicks on the confidence icon.
        if (e.Source is Control src)
        {
            // Walk up from the source to the row Border; if we pass
            // a ConfidenceClick border on the way, bail.
            var check = src;
            // Stops at the row Border so a ConfidenceClick tag outside this row is never seen; a
            // null Parent ends the walk at the root.
            while (check != null && check != border)
            {
                if (check is Border b &&
                    string.Equals(b.Tag as string, "ConfidenceClick",
                        StringComparison.Ordinal))
                {
                    return;
                }

                // The walk follows the logical Parent chain, which reaches the Border through the
                // Grid and StackPanel in the row template.
                check = check.Parent as Control;
            }
        }

        // The row's DataContext is the TransactionListItem; the view's DataContext must be the
        // list view model.
        if (border.DataContext is not null &&
            DataContext is RenlaRa.Desktop.ViewModels.Transactions.TransactionListViewModel vm)
        {
            vm.ToggleEditCommand.Execute(border.DataContext);
        }
    }

    /// <summary>
    /// Handles Enter key on a transaction row — expands the inline edit form.
    /// </summary>
    private void OnRowKeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is Border border && border.DataContext is not null)
        {
            if (DataContext is RenlaRa.Desktop.ViewModels.Transactions.TransactionListViewModel vm)
            {
                if (e.Key == Key.Enter)
                {
                    vm.ToggleEditCommand.Execute(border.DataContext);
                    // Marked handled only for Enter, so other keys keep bubbling to the ListBox
                    // for navigation.
                    e.Handled = true;
                }
            }
        }
    }
}
