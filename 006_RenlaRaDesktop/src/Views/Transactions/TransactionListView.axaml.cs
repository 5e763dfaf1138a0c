using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

/// <summary>
/// Transaction list view with inline DataGrid editing and entry mode integration.
/// </summary>
public partial class TransactionListView : UserControl
{
    /// <summary>
    /// Handles keyboard shortcuts for transaction list.
    /// </summary>
    /// <remarks>
    /// Esc - cancel edit and restore original values.
    /// Enter - save a changed, valid row and commit the grid edit.
    /// </remarks>
    private void TransactionGrid_KeyDown(object? sender, KeyEventArgs e)
    {
        // Handle Esc to cancel edit
        if (e.Key == Key.Escape && _editingRow is not null)
        {
            // The row view model is reverted before the grid leaves edit mode, so the grid's
            // cancel ends the edit with the row's original values already restored.
            _editingRow.CancelEdit();
            TransactionGrid.CancelEdit();
            e.Handled = true;
            return;
        }

        // Handle Enter to save a changed row
        if (e.Key == Key.Enter && _editingRow is not null && _editingRow.IsDirty)
        {
            // An invalid row keeps edit mode and still marks Enter as handled, so the grid does
            // not move to the next row and the user can correct the values.
            if (_editingRow.Validate())
            {
                // SaveRowAsync is async void, so the grid commit below runs without waiting for
                // the save to finish.
                SaveRowAsync(_editingRow);
                TransactionGrid.CommitEdit();
            }
            e.Handled = true;
            return;
        }
    }

    /// <summary>
    /// Handles charge editor completion - enforces one-cell rule.
    /// </summary>
    private void InlineChargeEditor_EditComplete(object? sender, EventArgs e)
    {
        if (sender is InlineMoneyEditor editor && editor.DataContext is TransactionRowViewModel row)
        {
            // Zero or negative charge leaves the credit untouched; only a positive charge clears
            // the other amount.
            if (row.Charge > 0)
            {
                row.Credit = 0;
            }
            // Fire callback after charge edit completes
            row.OnAmountEditComplete?.Invoke();
        }
    }

    /// <summary>
    /// Handles credit editor completion - enforces one-cell rule.
    /// </summary>
    private void InlineCreditEditor_EditComplete(object? sender, EventArgs e)
    {
        if (sender is InlineMoneyEditor editor && editor.DataContext is TransactionRowViewModel row)
        {
            // Mirrors the charge rule: a positive credit zeroes the charge, so at most one of the
            // two stays positive.
            if (row.Credit > 0)
            {
                row.Charge = 0;
            }
            // Fire callback after credit edit completes
            row.OnAmountEditComplete?.Invoke();
        }
    }

    /// <summary>
    /// Saves the previous row if it was edited.
    /// </summary>
    private void SavePreviousRow(TransactionRowViewModel row)
    {
        if (row.Validate())
        {
            SaveRowAsync(row);
        }
    }

    /// <summary>
    /// Save row via ViewModel.
    /// </summary>
    private async void SaveRowAsync(TransactionRowViewModel row)
    {
        // Without a TransactionListViewModel as DataContext, the save is skipped with no error.
        if (DataContext is TransactionListViewModel vm)
        {
            await vm.SaveRowCommand.ExecuteAsync(row);
        }
    }

    /// <summary>
    /// Select all text on AutoCompleteBox load.
    /// Stores original text in Tag for Esc-cancel revert.
    /// </summary>
    private void PayeeAutoComplete_Loaded(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete) return;

        // Dispatch so focus and selection happen after the control is ready
        Dispatcher.UIThread.Post(() =>
        {
            // Store original text in Tag FIRST for Esc-cancel revert
            autoComplete.Tag = autoComplete.Text;

            // Focus the AutoCompleteBox
            autoComplete.Focus(NavigationMethod.Unspecified);

            // Select all text in the inner TextBox
            var innerTextBox = autoComplete.GetVisualDescendants()
                .OfType<TextBox>()
                .FirstOrDefault();

            // Selecting the whole payee means the first keystroke replaces it rather than
            // appending to it.
            innerTextBox?.SelectAll();

        }, DispatcherPriority.Input);
    }

    /// <summary>
    /// Fires on SelectionChanged to capture dropdown-pick-only edits.
    /// When user picks a suggestion from dropdown (mouse click or Down-arrow nav without typing),
    /// the picked suggestion is written to the text.
    /// </summary>
    private void PayeeAutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete)
        {
            return;
        }

        if (e.AddedItems.Count > 0)
        {
            // Only the first added item is used; items that are not strings become null and are
            // ignored.
            var newName = e.AddedItems[0] as string;
            // Only update if the AddedItem is not null/empty
            if (newName is not null && !string.IsNullOrEmpty(newName))
            {
                autoComplete.Text = newName;
            }
        }
    }

    /// <summary>
    /// Handles Esc/Tab/Enter in PayeeAutoComplete.
    /// Esc = restore original text from Tag and close the dropdown.
    /// Tab/Enter = take the selected suggestion or finalize typed text, then commit the grid edit.
    /// </summary>
    private void PayeeAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete)
        {
            return;
        }

        if (e.Key == Key.Escape)
        {
            // Revert to the original text
            autoComplete.Text = autoComplete.Tag as string ?? String.Empty;
            // Closing the dropdown with the key marked handled keeps the grid's own Escape handler
            // from also cancelling the row.
            autoComplete.IsDropDownOpen = false;
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Tab || e.Key == Key.Enter)
        {
            // A non-empty selected suggestion takes priority over whatever was typed.
            var selected = autoComplete.SelectedItem as string;
            if (selected is not null && !string.IsNullOrEmpty(selected))
            {
                autoComplete.Text = selected;
            }
            else
            {
                // Reuses the click-away matching so Tab and Enter finalize typed text the same way
                // focus loss does; if the dropdown is open, nothing is changed.
                PayeeAutoComplete_LostFocus(sender, e);
            }

            // Tab and Enter are left unhandled here, so normal grid navigation still runs after
            // the commit.
            TransactionGrid?.CommitEdit();
        }
    }

    /// <summary>
    /// Handles focus loss (click-away) - finalizes text not in dropdown list.
    /// Only when the dropdown is closed.
    /// If typed text matches a dropdown item ignoring case, that item is used;
    /// otherwise the first item containing the text is used, else the text stays as typed.
    /// </summary>
    private void PayeeAutoComplete_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete)
        {
            return;
        }

        // While the dropdown is open the user may still pick an item, so the text is not finalized
        // yet.
        if (autoComplete.IsDropDownOpen)
        {
            return;
        }

        var text = autoComplete.Text;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        if (autoComplete.ItemsSource is IEnumerable<string> items)
        {
            var exactMatch = items.FirstOrDefault(i => i.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (exactMatch is not null)
            {
                autoComplete.Text = exactMatch;
                return;
            }

            // The first item containing the text wins, in ItemsSource order: typing "co" becomes
            // whichever of several names containing "co" is listed first.
            var partialMatch = items.FirstOrDefault(i => i.Contains(text, StringComparison.OrdinalIgnoreCase));
            if (partialMatch is not null)
            {
                autoComplete.Text = partialMatch;
            }
        }
    }
}
