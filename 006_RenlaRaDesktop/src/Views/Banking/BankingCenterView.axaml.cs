/*
 * Code-behind for the banking screen. It connects the view model's export callbacks to save-path
 * and custom-export dialogs, and reacts to view-model property changes by scrolling the account
 * carousel or resizing grid columns. It also handles keyboard and pointer input on the
 * pending-transactions grid and its inline editors. Grid columns are found by their header text
 * ("Payee", "Category", "Memo" and so on), so headers in the markup must match the strings used
 * here. Several steps are posted to the UI dispatcher at a chosen priority so that they run after
 * the current event, binding update or grid commit has finished.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenlaRa.Application.Export.Interfaces;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.Views.Export;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    /// <summary>
    /// Horizontal distance, in device-independent pixels, that the carousel moves for each arrow
    /// click or Left/Right key. The scroll handlers clamp the result to the range 0 to (extent −
    /// viewport).
    /// </summary>
    private const double CardScrollStep = 232;

    /// <summary>
    /// Set while a category picked from the dropdown is being written into the box. It is cleared
    /// by a Background-priority post, and while it is set CategoryAutoComplete_LostFocus skips its
    /// matching so it cannot overwrite the picked value.
    /// </summary>
    private bool _isCommittingSelection;
    private TextBlock[]? _collapseTexts;
    private double[]? _collapseSavings;
    private Control[]? _headerCollapseElements;
    private double[]? _headerCollapseSavings;
    private bool _collapseInitialized;

    public BankingCenterView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        // Every header click goes through TransactionsGrid_Sorting, which always marks the event
        // handled, so the grid's built-in sort never reorders rows.
        TransactionsGrid.Sorting += TransactionsGrid_Sorting;
        Loaded += OnViewLoaded;
    }

    /// <summary>
    /// The view model last subscribed to, kept so its PropertyChanged handler can be detached when
    /// DataContext changes; otherwise a replaced view model would keep driving this view.
    /// </summary>
    private BankingCenterViewModel? _previousViewModel;

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Unsubscribe from previous view model
        if (_previousViewModel != null)
        {
            _previousViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (DataContext is BankingCenterViewModel vm)
        {
            vm.PropertyChanged += OnViewModelPropertyChanged;
            // The top level is looked up when the view model invokes the callback, not when the
            // callback is installed.
            vm.RequestExportFilePath = (name, format) =>
                ExportFileDialog.RequestSavePathAsync(TopLevel.GetTopLevel(this), name, format);
            vm.RequestCustomExport = async (dataSource, count) =>
            {
                // The custom export dialog needs an owning Window; under any other top level, or
                // when the view is detached, the callback returns null without showing a dialog.
                if (TopLevel.GetTopLevel(this) is not Window window) return null;
                return await CustomExportDialog.ShowAsync(window, dataSource, count);
            };
            _previousViewModel = vm;
        }
        else
        {
            // Clearing the reference means a later DataContext change does not try to unsubscribe
            // a view model that is no longer attached.
            _previousViewModel = null;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BankingCenterViewModel.SelectedAccount))
        {
            ScrollSelectedAccountIntoView();
        }
        else if (e.PropertyName == nameof(BankingCenterViewModel.ShowMemoColumn))
        {
            if (sender is BankingCenterViewModel vm)
            {
                // Posted at Render priority instead of applied inline, so the widths change after
                // the current property-change notification has finished.
                Dispatcher.UIThread.Post(() =>
                {
                    UpdateColumnWidthsForMemoVisibility(vm.ShowMemoColumn);
                }, DispatcherPriority.Render);
            }
        }
    }

    /// <summary>
    /// If either column is missing, nothing changes. With memo shown, Payee takes the star space
    /// and Category is fixed at 220 px. With memo hidden, Category becomes 1.5* against Payee's 1*,
    /// so 500 px of shared star space splits 200 / 300.
    /// </summary>
    private void UpdateColumnWidthsForMemoVisibility(bool memoVisible)
    {
        var payeeColumn = TransactionsGrid.Columns.FirstOrDefault(c => c.Header?.ToString() == "Payee");
        var categoryColumn = TransactionsGrid.Columns.FirstOrDefault(c => c.Header?.ToString() == "Category");
        
        if (payeeColumn == null || categoryColumn == null)
            return;

        if (memoVisible)
        {
            payeeColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            categoryColumn.Width = new DataGridLength(220, DataGridLengthUnitType.Pixel);
        }
        else
        {
            payeeColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            categoryColumn.Width = new DataGridLength(1.5, DataGridLengthUnitType.Star);
        }
    }

    private void ScrollSelectedAccountIntoView()
    {
        if (DataContext is not BankingCenterViewModel vm || vm.SelectedAccount == null)
            return;

        // The card's position in AccountCards is used as the container index in the carousel's
        // ItemsControl; a selected account not found in the list is ignored.
        var index = vm.AccountCards.IndexOf(vm.SelectedAccount);
        if (index < 0) return;

        // Use UI thread dispatch to ensure items are materialized
        Dispatcher.UIThread.Post(() =>
        {
            if (AccountCarousel == null)
                return;

            // The carousel's content must be the ItemsControl that holds the cards; any other
            // content ends the scroll silently.
            var itemsControl = AccountCarousel.Content as ItemsControl;
            if (itemsControl == null)
                return;

            // ContainerFromIndex yields null when the item has no realized container, and then no
            // scrolling happens.
            var container = itemsControl.ContainerFromIndex(index);
            if (container != null)
            {
                container.BringIntoView();
            }
        }, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// A press on the backdrop behind the tags editor runs the editor's CancelCommand, closing it
    /// without applying changes.
    /// </summary>
    private void OnTagsDialogBackgroundPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is BankingCenterViewModel vm && vm.TagsEditorViewModel != null)
        {
            vm.TagsEditorViewModel.CancelCommand.Execute(null);
        }
    }

    private void TransactionsGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // When editing a split line, only allow editing Category and Memo columns
        if (e.Row.DataContext is PendingTransactionRowViewModel vm && vm.IsSplitLineDisplay)
        {
            // A column with no header is treated as "" and is therefore blocked on split lines as
            // well.
            var header = e.Column?.Header?.ToString() ?? "";
            if (header != "Category" && header != "Memo")
            {
                e.Cancel = true;
                return;
            }
        }
    }

    // Space key to check/uncheck selected row
    private void TransactionsGrid_KeyDown(object? sender, KeyEventArgs e)
    {
        // Space toggles the row's IsSelected flag, not the grid's own selection. The
        // TextBox/AutoCompleteBox check only applies when the grid has a current column and is not
        // read-only.
        if (e.Key == Key.Space)
        {
            // Check if we're editing a text box or in an AutoCompleteBox
            if (sender is DataGrid grid)
            {
                // If we're currently editing, let the text box handle the space
                if (grid.CurrentColumn != null && !grid.IsReadOnly)
                {
                    // Check if the event came from a TextBox (editing mode)
                    if (e.Source is TextBox || (e.Source is Visual source && source.FindAncestorOfType<AutoCompleteBox>() != null))
                        return;
                }

                // Toggle selection of the selected row
                if (grid.SelectedItem is PendingTransactionRowViewModel selectedRow)
                {
                    // Marked handled so the grid does not also act on Space; the view model is
                    // then asked to recount the selected rows.
                    selectedRow.IsSelected = !selectedRow.IsSelected;
                    e.Handled = true;
                    
                    // Update the selected count
                    if (DataContext is BankingCenterViewModel vm2)
                    {
                        vm2.UpdateSelectedCount();
                    }
                }
            }
        }
    }

    // Sort by clicked column header
    private void TransactionsGrid_Sorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is not BankingCenterViewModel vm) return;
        
        // Prevent default sorting since we're doing it ourselves
        if (!vm.AllowSorting)
        {
            // With sorting disabled, header clicks are swallowed and the row order stays as it is.
            e.Handled = true;
            return;
        }

        var header = e.Column.Header?.ToString() ?? "";
        // Maps header text to the key passed to SortByCommand. A header outside this list, such as
        // an unlabeled column, gives null: the click is consumed but nothing is sorted.
        var sortProperty = header switch
        {
            "Date" => "Date",
            "Payee" => "Payee",
            "Memo" => "Memo",
            "Amount" => "Amount",
            "Spent" => "Spent",
            "Received" => "Received",
            "Category" => "Category",
            "Tags" => "Tags",
            _ => null
        };

        if (sortProperty != null)
        {
            vm.SortByCommand.Execute(sortProperty);
        }
        // Handled in every case so the grid's own sort never runs on top of the view model's.
        e.Handled = true;
    }

    private void CategoryAutoComplete_Loaded(object? sender, VisualTreeAttachmentEventArgs e)
    {
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete != null)
        {
            // Set focus immediately for instant typing
            Dispatcher.UIThread.Post(() => 
            {
                // Posted at Input priority so focus is taken after the box has finished attaching,
                // letting the user type as soon as the cell enters edit mode.
                autoComplete.Focus();
            }, DispatcherPriority.Input);
        }
    }

    private void CategoryAutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Fill textbox with selected category immediately
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        // Only the first added item is used; a pure deselection (no added items) leaves the typed
        // text alone.
        if (e.AddedItems.Count > 0)
        {
            var selectedItem = e.AddedItems[0] as string;
            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem))
            {
                _isCommittingSelection = true;
                autoComplete.Text = selectedItem;
                // Reset flag after a short delay to allow the commit to process
                Dispatcher.UIThread.Post(() => _isCommittingSelection = false, DispatcherPriority.Background);
            }
        }
    }

    /// <summary>
    /// On focus loss, snaps the typed text to a category: first a case-insensitive exact match,
    /// then the first entry containing the text. Typing "groc" against ["Food", "Groceries"] finds
    /// no exact match and settles on "Groceries". When several entries contain the text,
    /// ItemsSource order decides.
    /// </summary>
    private void CategoryAutoComplete_LostFocus(object? sender, RoutedEventArgs e)
    {
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        // Skip matching if we're in the middle of committing a selection
        if (_isCommittingSelection)
            return;

        // Skip matching if dropdown is still open (user might have arrow-keyed to a selection)
        if (autoComplete.IsDropDownOpen)
            return;

        // Auto-complete with the first matching category when focus leaves
        var text = autoComplete.Text;
        // Blank text is left blank rather than matched to the first category.
        if (string.IsNullOrWhiteSpace(text))
            return;

        // Check if the text matches any category (case-insensitive search)
        if (autoComplete.ItemsSource is System.Collections.Generic.IEnumerable<string> categories)
        {
            // First try exact match
            var exactMatch = categories.FirstOrDefault(c => 
                c.Equals(text, StringComparison.OrdinalIgnoreCase));
            
            if (exactMatch != null)
            {
                autoComplete.Text = exactMatch;
                return;
            }

            // Then try contains match
            var containsMatch = categories.FirstOrDefault(c => 
                c.Contains(text, StringComparison.OrdinalIgnoreCase));
            
            if (containsMatch != null)
            {
                autoComplete.Text = containsMatch;
            }
        }
    }

    /// <summary>
    /// Escape restores the payee saved in Tag by PayeeAutoComplete_Loaded and closes the dropdown.
    /// Tab or Enter fills in the highlighted suggestion, or falls back to the same matching used on
    /// focus loss.
    /// </summary>
    private void PayeeAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        if (e.Key == Key.Escape)
        {
            // Revert to original payee and close edit
            autoComplete.Text = autoComplete.Tag as string ?? string.Empty;
            autoComplete.IsDropDownOpen = false;
            e.Handled = true;
            return;
        }
        else if (e.Key == Key.Tab || e.Key == Key.Return)
        {
            // Fill with selected payee on Tab or Enter
            var selectedItem = autoComplete.SelectedItem as string;
            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem))
            {
                autoComplete.Text = selectedItem;
            }
            else
            {
                // Auto-complete with first matching item
                PayeeAutoComplete_LostFocus(sender, e);
            }
            // The cell edit is committed before the row's OnPayeeEdited callback runs. The key is
            // not marked handled, so it still reaches the grid.
            TransactionsGrid?.CommitEdit();
            if (autoComplete.DataContext is PendingTransactionRowViewModel row)
                row.OnPayeeEdited?.Invoke(row);
        }
    }

    /// <summary>
    /// Tab fills the category like focus loss does, then moves editing to the next row that still
    /// needs a category; Shift+Tab searches upward. With rows 0–4, the editor on row 1, row 2 a
    /// transfer and row 3 uncategorized, Tab jumps to row 3. If no such row exists, the key is left
    /// for the grid's default Tab handling.
    /// </summary>
    private void CategoryAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Tab)
        {
            var originAutoComplete = sender as AutoCompleteBox;
            if (originAutoComplete == null) return;

            // Fill with selected category on Tab
            var selectedItem = originAutoComplete.SelectedItem as string;
            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem))
            {
                originAutoComplete.Text = selectedItem;
            }
            else
            {
                // Auto-complete with first matching item
                CategoryAutoComplete_LostFocus(sender, e);
            }

            var row = originAutoComplete.DataContext as PendingTransactionRowViewModel;
            if (row == null || TransactionsGrid == null) return;

            var vm = DataContext as BankingCenterViewModel;
            if (vm == null) return;

            var currentIndex = vm.Transactions.IndexOf(row);
            if (currentIndex < 0) return;

            var isForwardTab = !e.KeyModifiers.HasFlag(KeyModifiers.Shift);
            var nextIndex = -1;
            var delta = isForwardTab ? 1 : -1;

            var searchIndex = currentIndex + delta;
            while (searchIndex >= 0 && searchIndex < vm.Transactions.Count)
            {
                var candidate = vm.Transactions[searchIndex];
                // Rows that already have a category, transfers and split rows are skipped because
                // they are not waiting for a category.
                if (candidate.SelectedCategoryId == null && !candidate.IsTransfer && !candidate.IsSplit)
                {
                    nextIndex = searchIndex;
                    break;
                }
                searchIndex += delta;
            }

            if (nextIndex >= 0)
            {
                e.Handled = true;
                // Two stages: at Normal priority the edit is committed, the target row selected
                // and scrolled into view. A later Background post then makes Category the current
                // column and begins the edit once the grid has processed the new selection.
                Dispatcher.UIThread.Post(() =>
                {
                    var nextRow = vm.Transactions[nextIndex];
                    TransactionsGrid.CommitEdit();
                    TransactionsGrid.SelectedItem = nextRow;
                    TransactionsGrid.ScrollIntoView(nextRow, null);
                    Dispatcher.UIThread.Post(() =>
                    {
                        var categoryColumn = TransactionsGrid.Columns.FirstOrDefault(c => (c.Header as string) == "Category");
                        if (categoryColumn != null)
                        {
                            TransactionsGrid.CurrentColumn = categoryColumn;
                        }
                        TransactionsGrid.BeginEdit();
                    }, DispatcherPriority.Background);
                }, DispatcherPriority.Normal);
            }
        }
    }

    /// <summary>
    /// The command runs only when the combo's item differs from vm.SelectedAccount. When a binding
    /// pushes the already-selected account into the combo, nothing is re-executed, which avoids a
    /// selection loop.
    /// </summary>
    private void OnDropdownAccountChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox combo) return;
        
        // Check if this is user interaction (has selected item that differs from current)
        if (combo.SelectedItem is BankAccountCardViewModel selectedAccount)
        {
            // Only trigger if this is actual user selection, not binding sync
            // We detect this by checking if the ViewModel changed programmatically
            if (DataContext is BankingCenterViewModel vm && vm.SelectedAccount != selectedAccount)
            {
                // Execute SelectAccountCommand to properly sync everything
                vm.SelectAccountCommand.Execute(selectedAccount);
            }
        }
    }

    private void OnScrollCarouselLeft(object? sender, RoutedEventArgs e)
    {
        if (AccountCarousel == null) return;
        // Offset 300 moves to 68; offset 100 stops at 0 instead of going negative.
        var newX = Math.Max(0, AccountCarousel.Offset.X - CardScrollStep);
        AccountCarousel.Offset = AccountCarousel.Offset.WithX(newX);
    }

    private void OnScrollCarouselRight(object? sender, RoutedEventArgs e)
    {
        if (AccountCarousel == null) return;
        // The largest useful offset is extent minus viewport, floored at 0 when all cards fit.
        // With extent 1200 and viewport 800 the maximum is 400, so offset 300 moves to 400 rather
        // than 532.
        var maxX = Math.Max(0, AccountCarousel.Extent.Width - AccountCarousel.Viewport.Width);
        var newX = Math.Min(maxX, AccountCarousel.Offset.X + CardScrollStep);
        AccountCarousel.Offset = AccountCarousel.Offset.WithX(newX);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Avoid hijacking arrow keys while typing inside the editor
        var focused = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();
        // While a text editor has focus, Left and Right keep their caret-moving meaning and are
        // passed to the base handler.
        if (focused is TextBox or AutoCompleteBox)
        {
            base.OnKeyDown(e);
            return;
        }

        if (e.Key == Key.Left)
        {
            OnScrollCarouselLeft(this, e);
            e.Handled = true;
        }
        else if (e.Key == Key.Right)
        {
            OnScrollCarouselRight(this, e);
            e.Handled = true;
        }
        else
        {
            base.OnKeyDown(e);
        }
    }

    private void DatePicker_KeyDown(object? sender, KeyEventArgs e)
    {
        // Oem2 and OemQuestion are the same key (the "/" and "?" key on US layouts); it is
        // swallowed so the date picker never receives it.
        if (e.Key == Key.Oem2 || e.Key == Key.OemQuestion)
        {
            e.Handled = true;
        }
    }

    private void StartDatePicker_LostFocus(object? sender, RoutedEventArgs e)
    {
        // When the date picker loses focus (e.g. user clicked elsewhere after selecting a date),
        // fire the input command to refresh data
        if (DataContext is BankingCenterViewModel vm)
        {
            // Leaving the start-date picker tells the view model to refresh for the custom range.
            vm.OnCustomStartDateLostFocus();
        }
    }

    /// <summary>
    /// Clicking the suggestion chip applies the suggested name as the row's category path and then
    /// clears the suggestion. An empty suggestion is just cleared. The event is handled so the
    /// press does not also reach the row.
    /// </summary>
    private void AiSuggestion_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Control ctrl && ctrl.DataContext is PendingTransactionRowViewModel row)
        {
            var suggestion = row.AiSuggestedCategoryName;
            if (!string.IsNullOrEmpty(suggestion))
            {
                row.SelectedCategoryPath = suggestion;
            }
            row.AiSuggestedCategoryName = null;
            e.Handled = true;
        }
    }

    private void AiSuggestionDismiss_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Control ctrl && ctrl.DataContext is PendingTransactionRowViewModel row)
        {
            row.AiSuggestedCategoryName = null;
        }
    }

    private void PayeeAutoComplete_Loaded(object? sender, VisualTreeAttachmentEventArgs e)
    {
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        Dispatcher.UIThread.Post(() =>
        {
            // Tag keeps the payee text as it was when the editor opened, read inside the post
            // after bindings have applied; Escape in PayeeAutoComplete_KeyDown restores it.
            autoComplete.Tag = autoComplete.Text;

            // Set focus immediately for instant typing
            autoComplete.Focus();
            // Selecting all the inner TextBox text makes the first keystroke replace the old payee
            // instead of appending to it.
            var textBox = autoComplete.GetVisualDescendants().OfType<TextBox>().FirstOrDefault();
            textBox?.SelectAll();
        }, DispatcherPriority.Input);
    }

    /// <summary>
    /// Unlike the category editor, this sets no guard flag; PayeeAutoComplete_LostFocus only checks
    /// whether the dropdown is open.
    /// </summary>
    private void PayeeAutoComplete_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        // Fill textbox with selected payee immediately
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        if (e.AddedItems.Count > 0)
        {
            var selectedItem = e.AddedItems[0] as string;
            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem))
            {
                autoComplete.Text = selectedItem;
            }
        }
    }

    /// <summary>
    /// Uses the same exact-then-contains matching as the category editor. OnPayeeEdited only fires
    /// when the dropdown is closed and the text is not blank, since both cases return early.
    /// </summary>
    private void PayeeAutoComplete_LostFocus(object? sender, RoutedEventArgs e)
    {
        // Auto-complete with the first matching item when focus leaves
        var autoComplete = sender as AutoCompleteBox;
        if (autoComplete == null) return;

        // Skip matching if dropdown is still open (e.g., user is arrow-keying through items)
        if (autoComplete.IsDropDownOpen)
            return;

        var text = autoComplete.Text;
        if (string.IsNullOrWhiteSpace(text))
            return;

        // Check if the text matches any item (case-insensitive search)
        if (autoComplete.ItemsSource is System.Collections.Generic.IEnumerable<string> items)
        {
            // First try exact match
            var exactMatch = items.FirstOrDefault(i =>
                i.Equals(text, StringComparison.OrdinalIgnoreCase));

            if (exactMatch != null)
            {
                autoComplete.Text = exactMatch;
            }
            else
            {
                // Then try contains match
                var containsMatch = items.FirstOrDefault(i =>
                    i.Contains(text, StringComparison.OrdinalIgnoreCase));

                if (containsMatch != null)
                {
                    autoComplete.Text = containsMatch;
                }
            }
        }

        if (autoComplete.DataContext is PendingTransactionRowViewModel row)
            row.OnPayeeEdited?.Invoke(row);
    }

    /// <summary>
    /// Memo suggestions are refreshed for the row's payee text before the box takes focus, so the
    /// dropdown offers memos tied to that payee.
    /// </summary>
    private void MemoAutoComplete_Loaded(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is AutoCompleteBox acb)
        {
            if (acb.DataContext is PendingTransactionRowViewModel row)
            {
                if (DataContext is BankingCenterViewModel vm)
                    vm.RefreshMemoSuggestionsForPayee(row.EditableDescription);
            }
            Dispatcher.UIThread.Post(() => acb.Focus(), DispatcherPriority.Input);
        }
    }

    private void MemoAutoComplete_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is AutoCompleteBox acb &&
            acb.DataContext is PendingTransactionRowViewModel row)
        {
            // Leaving the memo editor reports the row through its OnMemoEdited callback, if one is
            // set.
            row.OnMemoEdited?.Invoke(row);
        }
    }
}
