using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    /// <summary>
    /// Multi-select description editing:
    /// - Ctrl+Click: Select the ENTIRE text (for multi-select editing)
    /// - Before editing any cell, all selected cells revert to original
    /// </summary>
    private void WireDescriptionAutoComplete()
    {
        var autoComplete = this.FindControl<AutoCompleteBox>("DescriptionAutoComplete");
        // Without the named control, none of the handlers are attached.
        if (autoComplete == null) return;

        var hasFocus = false;
        var expectPointerTap = false; // Only click-initiated focus may bulk-select

        // Track when pointer presses on TextBox
        autoComplete.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
        {
            // Check if this is Ctrl+Click for multi-select
            if (e.KeyModifiers == KeyModifiers.Control)
            {
                // Handling the press in the tunnel phase stops the normal click from placing a
                // caret over the selection made below.
                e.Handled = true;
                autoComplete.Tag = autoComplete.Text; // Store original for revert

                // Focus then select ALL text - Avalonia resets selection on focus
                autoComplete.Focus();
                var textBox = autoComplete.GetVisualDescendants()
                    .OfType<TextBox>().FirstOrDefault();
                textBox?.SelectAll();
            }
            else
            {
                // Single click: keyboard focus now comes from pointer-focus (any cell entry),
                // so the pointer path just flags that focus is about to land via a tap.
                expectPointerTap = true;
                // Tag keeps the text from before the edit as the revert point.
                autoComplete.Tag = autoComplete.Text;
            }
        }, RoutingStrategies.Tunnel);

        autoComplete.GotFocus += (_, _) =>
        {
            // Delay to let Avalonia's focus handling complete - don't TryFocus aggressively
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // GotFocus can fire more than once per focus session, so only the first posted
                // callback runs; LostFocus resets the flag.
                if (hasFocus) return;
                hasFocus = true;

                // Track that this cell is now focused for keyboard shortcuts
                FocusedCellAvoId = GetTransactionAvoIdFromElement(autoComplete);

                // Only select all if focus was gained by click (not auto-focus from clicking row)
                var textBox = autoComplete.GetVisualDescendants()
                    .OfType<TextBox>().FirstOrDefault();
                // Empty text is not selected. The tap flag still clears below.
                if (textBox != null &&
                    !string.IsNullOrEmpty(autoComplete.Text) && expectPointerTap)
                {
                    // Select all text - user can start typing immediately
                    textBox.SelectAll();
                    autoComplete.Tag = autoComplete.Text; // Store original for revert
                }

                // Reset on every focus so a later keyboard or programmatic focus does not select
                // all the text.
                expectPointerTap = false;
            }, Avalonia.Threading.DispatcherPriority.Input);
        };

        autoComplete.LostFocus += (_, _) =>
        {
            hasFocus = false;
            expectPointerTap = false;
            ToggleGridWheelScroll(true);

            // Clear multi-select on focus lost (discard changes requirement)
            if (SelectedCells.Count > 1)
            {
                // Revert before clearing, because the revert works on the cells that are still
                // selected.
                RevertSelectedCellsToOriginal();
                ClearCellSelection();
            }

            // Clear focused cell when focus leaves
            if (FocusedCellAvoId != null)
            {
                FocusedCellAvoId = null;
            }
        };

        // Clear multi-select when user starts typing or navigating
        autoComplete.KeyDown += (_, e) =>
        {
            expectPointerTap = false; // typing/navigating, not a tap focus
            // Pressing Ctrl alone keeps the multi-selection, so the user can Ctrl+click more
            // cells.
            if (SelectedCells.Count > 1 && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
            {
                RevertSelectedCellsToOriginal();
                ClearCellSelection();
            }

            // Ctrl+Z: Revert this cell's description change
            if (e.Key == Key.Z && e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                if (DataContext is TransactionListViewModel vm &&
                    FocusedCellAvoId != null)
                {
                    // Rows are matched by AvoId. If the row has left the list, nothing is
                    // reverted.
                    var txn = vm.Transactions.FirstOrDefault(t => t.AvoId == FocusedCellAvoId);
                    if (txn != null)
                    {
                        txn.RevertDescription();
                    }
                }
                // The key is marked handled even when no row matches, so Ctrl+Z never falls
                // through to other handlers.
                e.Handled = true;
            }
        };
    }
}
