/*
 * Commits an inline credit edit by passing the edited transaction row to the list's view model
 * once the money editor reports completion.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using RenlaRa.Domain.Entities;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    private void InlineCreditEditor_EditComplete(object? sender, System.EventArgs e)
    {
        // The event is silently ignored unless the sender, list and row contexts all have the
        // expected types.
        if (sender is InlineMoneyEditor editor && DataContext is TransactionListViewModel vm
            && editor.DataContext is TransactionItemViewModel item)
        {
            // Post queues the commit, so it runs after this handler returns.
            Dispatcher.UIThread.Post(() => vm.CommitInlineEdit(item));
        }
    }
}
