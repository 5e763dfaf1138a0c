/*
 * Code-behind that passes row gestures and payee-box keys and focus changes to the
 * TransactionListViewModel held in DataContext. A double-tap or context request on either row grid
 * opens the edit dialog. The payee AutoCompleteBox drives inline editing: it focuses and selects
 * its text when loaded, commits on a chosen item, Enter, Tab or focus loss, and cancels on Escape.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    public TransactionListView()
    {
        InitializeComponent();
    }

    private void Row1Grid_DoubleTapped(object? sender, TappedEventArgs e)
    {
        ((TransactionListViewModel?)DataContext)?.OpenInEditDialog();
        // Marking the tap handled stops it bubbling to ancestor controls.
        e.Handled = true;
    }

    private void Row2Grid_DoubleTapped(object? sender, TappedEventArgs e)
    {
        ((TransactionListViewModel?)DataContext)?.OpenInEditDialog();
        e.Handled = true;
    }

    /// <summary>
    /// A context request opens the same dialog as a double-tap.
    /// </summary>
    private void Row1Grid_ContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        ((TransactionListViewModel?)DataContext)?.OpenInEditDialog();
        e.Handled = true;
    }

    private void Row2Grid_ContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        ((TransactionListViewModel?)DataContext)?.OpenInEditDialog();
        e.Handled = true;
    }

    private void PayeeAutoComplete_Loaded(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
    {
        if (sender is AutoCompleteBox box)
        {
            box.Focus();
            // Selecting all text lets typing replace the current payee at once.
            box.SelectAll();
        }
    }

    private void PayeeAutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
    {
        if (sender is not AutoCompleteBox box) return;
        // A cleared selection (null) or a non-Competitor item changes nothing.
        if (box.SelectedItem is not Competitor selected)
            return;

        // Acts only while a row is in inline edit, meaning EditingTransactionId is set.
        if (DataContext is TransactionListViewModel vm &&
            vm.EditingTransactionId != null)
        {
            // Auto-fill the text box when a payee is selected
            box.Text = selected.Name;
            // The category is overwritten only when the payee has a default; otherwise the current
            // one stays.
            if (selected.DefaultCategoryName != null)
                vm.EditingCategory = selected.DefaultCategoryName;
            vm.CommitInlineEdit();
        }
    }

    private void PayeeAutoComplete_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not TransactionListViewModel vm) return;
        if (sender is not AutoCompleteBox box)
        {
            vm.CommitInlineEdit();
            return;
        }
        // The user is "just selecting" when either the dropdown is open
        // OR a valid item is highlighted.
        var isJustSelecting = box.IsDropDownOpen ||
                              box.SelectedItem != null;
        // No commit while a pick is in progress; SelectionChanged commits once an item is chosen.
        if (isJustSelecting)
            return;
        vm.CommitInlineEdit();
    }

    private void PayeeAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not TransactionListViewModel vm) return;

        if (e.Key == Key.Enter)
        {
            vm.CommitInlineEdit();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            vm.CancelInlineEdit();
            e.Handled = true;
        }
        else if (e.Key == Key.Tab)
        {
            vm.CommitInlineEdit();
            // Leaving Tab unhandled lets normal focus navigation continue after the commit.
            e.Handled = false;
        }
    }
}
