using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Features.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Features.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Features.Transactions.Queries.GetRecentTransactions;
using RenlaRa.Application.Features.Transactions.Queries.GetTransactions;
using RenlaRa.Application.Features.Transactions.Queries.GetUnclearedTransactions;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Messages;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Services;
using RenlaRa.Domain.Entities;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using ApplicationServiceProvider = RenlaRa.Application.Services.IServiceProvider;
using IApplicationSettingsService = RenlaRa.Desktop.Services.IApplicationSettingsService;
using RenlaRa.Application.Services.AI;
using RenlaRa.Domain.Entities.AI;
using RenlaRa.Infrastructure.AI.Providers;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for displaying a list of transactions
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region Observable Properties

    /// <summary>
    /// Whether the AI service is available (has API key configured).
    /// Triggers HasAssistantSupport and CanOpenAssistant recomputation.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAssistantSupport))]
    [NotifyPropertyChangedFor(nameof(CanOpenAssistant))]
    private bool _isAIAvailable;

    [ObservableProperty]
    private bool _showSplits;

    partial void OnShowSplitsChanged(bool value)
    {
        // While preferences are loading, this skips both the save and the refilter. A restored
        // value is neither written back nor applied here.
        if (_isLoadingPreferences || _userPreferencesService == null) return;
        _userPreferencesService.SetPreference("TransactionView.ShowSplits", value);
        _ = _userPreferencesService.SaveAsync();
        ApplyFiltersAndSorting();
    }

    [ObservableProperty]
    private bool _showSplitsOnly;

    partial void OnShowSplitsOnlyChanged(bool value) => ApplyFiltersAndSorting();

    [ObservableProperty]
    private int _splitCount;

    #endregion

    /// <summary>
    /// Filtered transactions (data store output, no client/column filters).
    /// </summary>
    private IEnumerable<TransactionRowViewModel> FilteredTransactions => _filteredTransactions;

    #region Pagination state

    /// <summary>Total transactions matching the current filters across all pages.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TotalPages), nameof(CanGoNextPage),
                                                  nameof(CanGoPreviousPage), nameof(PageInfo),
                                                  nameof(ShowPagingControls))]
    private int _totalCount;

    /// <summary>1-based current page number.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TotalPages), nameof(CanGoNextPage),
                                                  nameof(CanGoPreviousPage), nameof(PageInfo))]
    private int _currentPage = 1;

    /// <summary>Number of rows currently held in memory (= data store's PageSize).</summary>
    [ObservableProperty] private int _visibleCount;

    /// <summary>Total amount across ALL filtered transactions (not just the loaded page).</summary>
    [ObservableProperty] private decimal _totalAmount;

    /// <summary>Authoritative total for the active filter set, computed by walking every
    /// filtered row (across every page) and running each through the same calculation the
    /// footer row uses on the loaded page. Magnitude totals respect category-scoped
    /// payments, refunds, the "hide transfers to off-budget accounts" setting, and split
    /// losses; Signed totals include refunds but never double-count split sides.</summary>
    [ObservableProperty] private decimal _filteredTotal;

    /// <summary>True when client-side filters (payee/category/components/date/status +
    /// memo/tag from grid filter) are active. Used by the footer to decide whether the row
    /// total is authoritative (active) or just an in-page preview (inactive).</summary>
    [ObservableProperty] private bool _hasActiveClientFilter;

    #endregion
    /// <summary>
    /// Total number of pages given the current PageSize and TotalCount.
    /// </summary>
    public int TotalPages => DataStore.PageSize <= 0
        ? 1
        : Math.Max(1, (TotalCount + DataStore.PageSize - 1) / DataStore.PageSize);

    /// <summary>
    /// True when there's a page after the current one.
    /// </summary>
    public bool CanGoNextPage => CurrentPage < TotalPages;

    /// <summary>
    /// True when there's a page before the current one.
    /// </summary>
    public bool CanGoPreviousPage => CurrentPage > 1;

    /// <summary>
    /// Display string for the paging control e.g. "Page 1 of 80".
    /// </summary>
    public string PageInfo => $"Page {CurrentPage} of {TotalPages}";

    /// <summary>
    /// True when there are multiple pages — drives paging controls visibility.
    /// </summary>
    public bool ShowPagingControls => TotalPages > 1;

    #region Checkbox properties

    /// <summary>
    /// Master "select all" toggle.
    /// </summary>
    [ObservableProperty]
    private bool _allChecked;

    #endregion

    #region Filter properties

    #endregion

    #region Sorting properties

    [ObservableProperty]
    private bool _allowSorting = false;

    private void ResetToDefaultSort()
    {
        // Grid column filters and the status filter count as user filters, as do the filter
        // panel's own filters.
        var hasUserFilters =
            (FilterViewModel?.HasActiveFilters ?? false)
            || !string.IsNullOrWhiteSpace(ColumnPayeeFilter)
            || !string.IsNullOrWhiteSpace(ColumnCategoryFilter)
            || !string.IsNullOrWhiteSpace(ColumnMemoFilter)
            || !string.IsNullOrWhiteSpace(ColumnTagFilter)
            || StatusFilter != null;

        // Falls back to descending when RecentFirst is set. It also does so when filters are
        // active and a sort column was already chosen, because that column is read before it is
        // overwritten below.
        var defaultDesc = RecentFirst || (hasUserFilters && SortColumn != null);

        SortColumn = "Date";
        SortAscending = !defaultDesc;
        ApplyFiltersAndSorting();
    }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenAssistantCommand))]
    private TransactionRowViewModel? _selectedRow;

    partial void OnSelectedRowChanged(TransactionRowViewModel? value)
    {
        if (value != null)
        {
            // Selecting a single row clears the master check, and the split panel follows that
            // row's split count. ShowSplits set here also triggers OnShowSplitsChanged, which
            // persists the value and refilters.
            AllChecked     = false;
            SplitCount     = value.Splits.Count;
            ShowSplits     = SplitCount > 0;
            ShowSplitsOnly = false;
        }
        else
        {
            ShowSplits     = false;
            ShowSplitsOnly = false;
            SplitCount     = 0;
        }
    }
    
    [ObservableProperty]
    private string? _sortColumn;

    partial void OnSortColumnChanged(string? value)
    {
    }

    [ObservableProperty]
    private bool _sortAscending = true;

    partial void OnSortAscendingChanged(bool value)
    {
    }

    #endregion

    #region New features

    /// <summary>
    /// Recent date-descending mode. Persisted per-account so the Recent overlay can still
    /// force its own order without overwriting the register's saved preference.
    /// </summary>
    [ObservableProperty]
    private bool _recentFirst;

    partial void OnRecentFirstChanged(bool value)
    {
        _userPreferencesService?.SetPreference("TransactionView.RecentFirst", value);
        // Unlike the other preference handlers, this one has no _isLoadingPreferences guard, so
        // restoring the value also writes it back.
        _userPreferencesService?.SaveAsync();

        if (SortColumn == "Date")
        {
            // The order only changes when the grid is already sorted by Date. Otherwise the saved
            // preference takes effect at the next reset to the default sort.
            SortAscending = !value;              // false = descending
            ApplyFiltersAndSorting();
        }
    }

    /// <summary>
    /// Whether the AddTransaction quick-add row is visible above the grid.
    /// </summary>
    [ObservableProperty]
    private bool _showQuickAdd;

    partial void OnAllowSortingChanged(bool value)
    {
        // Turning sorting off snaps back to the default Date order. Turning it on keeps the
        // current order.
        if (!value) ResetToDefaultSort();
    }

    partial void OnShowQuickAddChanged(bool value)
    {
        if (_isLoadingPreferences || _userPreferencesService == null) return;
        _userPreferencesService.SetPreference("TransactionView.ShowQuickAdd", value);
        _ = _userPreferencesService.SaveAsync();
    }

    /// <summary>
    /// How the Amount column is displayed: combined, inflow-only, or outflow-only.
    /// </summary>
    [ObservableProperty]
    private AmountDisplayMode _amountDisplayMode = AmountDisplayMode.Combined;

    partial void OnAmountDisplayModeChanged(AmountDisplayMode value)
    {
        if (_isLoadingPreferences || _userPreferencesService == null) return;
        _userPreferencesService.SetPreference("TransactionView.AmountDisplayMode", value.ToString());
        _ = _userPreferencesService.SaveAsync();
    }

// Payee
    [ObservableProperty]
    private string? _columnPayeeFilter;

// Memo
    [ObservableProperty]
    private string? _columnMemoFilter;

    [ObservableProperty]
    private bool _showMemoColumn;

    partial void OnShowMemoColumnChanged(bool value)
    {
        // Runs before the loading guard, so the payee search follows the memo column even while
        // preferences are restored.
        FilterViewModel.IncludeMemoInPayeeSearch = value;
        if (_isLoadingPreferences || _userPreferencesService == null) return;
        _userPreferencesService.SetPreference("TransactionView.ShowMemoColumn", value);
        _ = _userPreferencesService.SaveAsync();
    }

    [ObservableProperty]
    private bool _showTagsColumn;

    partial void OnShowTagsColumnChanged(bool value)
    {
        if (_isLoadingPreferences || _userPreferencesService == null) return;
        _userPreferencesService.SetPreference("TransactionView.ShowTagsColumn", value);
        _ = _userPreferencesService.SaveAsync();
    }
    
// Tag
    [ObservableProperty]
    private string? _columnTagFilter;
#endregion

// Category
    [ObservableProperty]
    private string? _columnCategoryFilter;


    #region Commands

    #region AI Commands

    /// <summary>
    /// Opens the AI assistant side drawer
    /// Opens the assistant, preferring whatever is currently selected.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenAssistant))]
    private async Task OpenAssistantAsync()
    {
        // Order of preference: the selected row, then the first checked row, then the first row on
        // the page. With an empty grid nothing opens.
        var target = SelectedRow
                     ?? Transactions.FirstOrDefault(t => t.IsChecked)
                     ?? Transactions.FirstOrDefault();

        if (target == null)
            return;

        await UIContext.ShowAssistantAsync(new AssistantContext
        {
            TransactionId = target.Id,
            Type = AssistantType.Generic,
            AccountId = SelectedAccount?.Id
        });
    }

    /// <summary>
    /// Bulk-deletes every row that is currently checked. Leaves transactions intact at the
    /// data store level until the user runs a sync (per DataStore design — checkbox actions
    /// mutate then auto-sync via OnTransactionPropertyChanged's debounce timer).
    /// </summary>
    [RelayCommand]
    private async Task DeleteSelectedTransactionsAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        // Every bulk action follows this pattern. Split parents are converted into standalone rows
        // first, and the whole action is cancelled if conversion yields nothing, so no checked row
        // is left half-edited.
        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        // IsDeleted is set on every checked row before any check is cleared, so the full set is
        // marked even though clearing IsChecked may change what the grid shows.
        foreach (var row in checkedRows)
            row.IsDeleted = true;

        // Auto-clear check state — deletes shouldn't leave stale checks behind.
        foreach (var row in checkedRows)
            row.IsChecked = false;
        AllChecked = false;
    }

    /// <summary>
    /// Sets the category on every checked row. <paramref name="parameter"/> is the
    /// category ID; empty string for "Uncategorized".
    /// </summary>
    [RelayCommand]
    private async Task SetCategoryForSelectedAsync(string? parameter)
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        // An empty or null parameter means "Uncategorized", which is stored as a null CategoryId
        // and never as an empty string.
        var categoryId = string.IsNullOrEmpty(parameter) ? null : parameter;
        foreach (var row in checkedRows)
            row.CategoryId = categoryId;
    }

    /// <summary>
    /// Sets the payee on every checked row. <paramref name="parameter"/> is the payee
    /// name as a string. In local mode the data store re-links the row's PayeeId when
    /// the new name resolves to an existing payee; in server mode the name is stored
    /// as-is and the server links it on next populate.
    /// </summary>
    [RelayCommand]
    private async Task SetPayeeForSelectedAsync(string? parameter)
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
            row.PayeeName = parameter;
    }

    /// <summary>
    /// Flips every checked row's <see cref="TransactionRowViewModel.IsCleared"/> via the
    /// wrapper so the actual entity's <c>Status</c> updates too in local mode.
    /// </summary>
    [RelayCommand]
    private async Task MarkSelectedAsClearedAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
            row.IsCleared = true;
    }

    /// <summary>
    /// Sets every checked row's status to Pending (clears Cleared, clears Reconciled).
    /// </summary>
    [RelayCommand]
    private async Task MarkSelectedAsPendingAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
            row.Status = TransactionStatus.Pending;
    }

    /// <summary>
    /// Sets list transactions from Cleared to Reconciled, for cleared transactions.
    /// </summary>
    [RelayCommand]
    private async Task MarkSelectedAsReconciledAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
        {
            // Only Cleared rows move to Reconciled. Pending rows in the selection are left as they
            // are.
            if (row.Status == TransactionStatus.Cleared)
                row.Status = TransactionStatus.Reconciled;
        }
    }

    /// <summary>
    /// Marks every checked row as business.
    /// </summary>
    [RelayCommand]
    private async Task MarkSelectedAsBusinessAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
            row.IsBusiness = true;
    }

    [RelayCommand]
    private async Task MarkSelectedAsPersonalAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
            row.IsBusiness = false;
    }

    [RelayCommand]
    private async Task ApplySelectedTagsAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
        {
            // Tags are replaced only when WorkingTags holds at least one tag the row lacks. If
            // WorkingTags is a subset of Tags, the row is left unchanged, so this call never
            // removes tags.
            if (row.WorkingTags.Any(tag => !row.Tags.Contains(tag))) 
                row.Tags = row.WorkingTags;
            
        }
    }

    [RelayCommand]
    private async Task ClearTagsForSelectedAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
        {
            // Rows that already have no tags are skipped, so they get no change notification.
            if (row.Tags.Any())
                row.Tags = null;
        }
    }

    [RelayCommand]
    private async Task CreateAndApplyBulkTagAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }
    }

    [RelayCommand]
    private async Task AcceptSelectedAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }

        foreach (var row in checkedRows)
        {
            // Each call moves a row one step: uncleared rows become Cleared and cleared rows
            // become Reconciled.
            if (row.IsCleared)
                row.Status = TransactionStatus.Reconciled;
            else
                row.Status = TransactionStatus.Cleared;
        }
    }

    [RelayCommand]
    private async Task AICategorizeSelectedAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }
    }

    [RelayCommand]
    private async Task LinkTransactionsAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }
    }

    [RelayCommand]
    private void OpenBatchEdit()
    {
    }

    

    [RelayCommand]
    private async Task SwapStatusesAsync()
    {
        var checkedRows = Transactions.Where(t => t.IsChecked).ToList();
        if (checkedRows.Count == 0) return;

        if (checkedRows.Any(r => r.IsSplitParent))
        {
            var cloned = await ConvertSplitsToTransactionsForEditingAsync(checkedRows, ResultType.No);
            if (!cloned) return;
        }
    }
    
    /// <summary>
    /// Opens a popup TagMultiSelect for this row and hands back the selected tag
    /// names on close — same pattern as <see cref="LinkTransactionsCommand"/>.
    /// Wired to the small "+" button on hover in the TagCell.
    /// </summary>
    [RelayCommand]
    private void OpenTagsEditor (TransactionRowViewModel row)
    {
    }
    
    #endregion
    /// <summary>
    /// Runtime-enum filter value for the StatusFilterControl ComboBox.
    /// Null or TransactionStatus.All matches every transaction.
    /// </summary>
    [ObservableProperty]
    private TransactionStatus? _statusFilter;

    #region Data commands

    /// <summary>
    /// Loads transactions from the API (server) or unallocated transactions (local)
    /// and wraps each row as a <see cref="TransactionRowViewModel"/>.
    /// </summary>
    [RelayCommand]
    private async Task LoadTransactions()
    {
        try
        {
            IsLoadingTransactions = true;
            SplitCount = 0;
            // Clearing the selection first resets the split state through OnSelectedRowChanged, so
            // no panel points at a row the reload may replace.
            SelectedRow   = null;

            ClearError();

            // Each load restores Date as the sort column. The sort direction keeps its previous
            // value.
            SortColumn = "Date";

            // Local-mode rows that were created offline (Id == Guid.Empty) are already
            // present in the grid from OnTransactionCreated's optimistic insert — a
            // background reload would wipe them before the create is flushed. Skip the
            // reload when any such row is present; the post-sync RefreshAsync path will
            // pick up the persisted entities once the user has synced.
            if (!AppSettings.IsConnectedToMaster
                && Transactions.Any(t => t.Id == Guid.Empty))
            {
                return;
            }

            if (AppSettings.IsConnectedToMaster)
            {
                // Server mode starts at a page size of 50 unless a larger size was set by the
                // pending-size block below.
                if (_dataStore.PageSize < 50 || _dataStore.PageSize == int.MaxValue)
                    _dataStore.PageSize = 50;
                await _dataStore.PopulateAsync();
            }
            else
            {
                // Reached only when not connected to master, so the conditional always yields
                // int.MaxValue. The whole local set of unallocated plus allocated rows is then
                // treated as one page, and TotalPages stays 1.
                DataStore.PageSize = AppSettings.IsConnectedToMaster ? 50 : int.MaxValue;
                var unallocated = await ProjectService.GetUnallocatedTransactionsAsync(ProjectDataPath);
                var allocatedLocal = await ProjectService.GetAllocatedTransactionsAsync(ProjectDataPath);

                await _dataStore.ReplaceAllAsync(unallocated.Concat(allocatedLocal));
            }
        }
        catch (Exception ex)
        {
            ShowError($"Failed to load transactions: {ex.Message}");
            _transactionsErrorSubscription.HandleException(ex);
        }
        finally
        {
            IsLoadingTransactions = false;

            // If the page size has changed, update the DataStore and reload again to fetch the correct number of transactions
            if (AppSettings.TransactionViewPageSize != null)
            {
                // A pending TransactionViewPageSize of 50 or more is applied here, then reset to 0
                // before the recursive reload. The next pass sees 0, fails the >= 50 test and
                // stops, so it recurses at most once. Values below 50 are ignored and stay
                // pending.
                var tmp = (int)AppSettings.TransactionViewPageSize;
                if ( tmp >= 50)
                {
                    _dataStore.PageSize = tmp;
                    AppSettings.TransactionViewPageSize  = 0;
                    // This runs in finally, so it also fires after a load failure or after the
                    // early return for unsaved offline rows. The early return then repeats and no
                    // reload happens until those rows are synced.
                    await LoadTransactions();
                }
            }
        }
    }

    /// <summary>
    /// Opens the TransactionEditView sheet pre-bound to this row. If the row is a split
    /// parent we close the parent and hand off to the standalone split editor; otherwise
    /// we stay on the parent editor.
    /// </summary>
    [RelayCommand]
    private async Task EditTransactionFromGridAsync(TransactionRowViewModel row)
    {
        // Close any existing TransactionEditViewModel
        if (NavigationService.Current is TransactionEditViewModel current)
        {
            // Only one edit sheet is kept open. An existing one is popped before the new one is
            // shown.
            NavigationService.GoBack();
        }

        await ShowAddTransactionSheetAsync(row.Id);
    }

    

    /// <summary>
    /// Deletes the matching row from the data store. If the row is a split parent we
    /// route through the existing batch-delete path which already handles the prompt.
    /// </summary>
    [RelayCommand]
    private async Task DeleteTransactionFromGridAsync(TransactionRowViewModel row)
    {
        // Local-mode rows that haven't been flushed to the API yet have Id == Guid.Empty
        // and CurrentAccount.UnallocatedTransactions.Clear() wipes the list — so the
        // backing Transaction is no longer in the list when DataStore.RefreshAsync runs.
        // Blur the row so Name ("*unsaved") and Amount (0) don't render, and let the
        // row drop out via OnTransactionDeleted.
        if (!AppSettings.IsConnectedToMaster && row.Id == Guid.Empty)
        {
            var rowName = row.Name;
            row.Name = "";
            row.Amount = 0m;
            row.OriginalAmount = 0m;
            row.IsDeleted = true;
            row.IsChecked = false;
            AllChecked = false;
            if (ReferenceEquals(SelectedRow, row)) SelectedRow = null;

            // ToList takes a snapshot so Allocations can be removed from inside the loop.
            foreach (var allocation in CurrentAccount.Allocations.ToList())
            {
                // Allocations are matched among unsaved transactions by description,
                // case-insensitive in the current culture, because the unsaved row has no usable
                // Id. Each matching allocation is removed and its amount is taken off the account balance.
                if (allocation.Transaction.Id == row.Id
                    && allocation.Transaction.Description?.Equals(rowName, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    CurrentAccount.Allocations.Remove(allocation);
                    SelectedAccount.Balance -= allocation.Amount;
                }
            }

            // The open balance is recomputed before the account is cached, so the saved copy
            // reflects the removed allocations.
            _dataStore.UpdateOpenBalance();
            await _userCacheRepository.SaveAsync(CurrentAccount);

            ApplyFiltersAndSorting();
            return;
        }

        // A split parent is converted before it is deleted. If the user declines or nothing is
        // converted, the delete is abandoned.
        if (row.IsSplitParent)
        {
            if (!await ConvertSplitsToTransactionsForEditingAsync(new[] { row }, ResultType.No))
                return;
            // After conversion the grid may hold a new row object with the same Id. The delete
            // goes to that instance, and the original is used only when no match is found.
            var cloned = Transactions.FirstOrDefault(t => t.Id == row.Id);
            if (cloned != null)
                row = cloned;
        }

        row.IsDeleted = true;
        if (ReferenceEquals(SelectedRow, row)) SelectedRow = null;
    }

    /// <summary>
    /// Creates a new linked transaction and opens the full TransactionEditView editor sheet
    /// </summary>
    public async Task AddLinkedTransactionAsync(Guid toTransactionId)
    {
        await ShowAddTransactionSheetAsync(linkedTransactionToId: toTransactionId);
    }

    /// <summary>
    /// Adds a new transaction to this account and opens the full editor sheet.
    /// The user fills in the details and clicks Save which calls CreateTransactionAsync.
    /// </summary>
    [RelayCommand]
    private async Task AddTransactionAsync()
    {
        await ShowAddTransactionSheetAsync();
    }

    /// <summary>
    /// Splits each given parent row into editable transactions: the parent is cloned as
    /// a new standalone row and each of its child splits becomes a separate transaction
    /// row. Children's net is merged into the parent copy (DataStore.ConvertSplitsToTransactions)
    /// and the children are re-routed to the correct off-budget / on-budget account.
    /// deletePrompt controls whether the user must confirm the delete
    /// (ResultType.No skips the prompt).
    /// </summary>
    /// <returns>True when at least one row was converted.</returns>
    private async Task<bool> ConvertSplitsToTransactionsForEditingAsync(
        IEnumerable<TransactionRowViewModel> parentRows, ResultType deletePrompt)
    {
        // Non-split rows are dropped, so a list with no split parents returns false without
        // calling the data store.
        var convertables = parentRows
            .Where(t => t.IsSplitParent)
            .Select(r => r.Id)
            .ToList();
        if (convertables.Count == 0) return false;

        // An empty result means nothing was converted, for example when the prompt was declined.
        // Callers treat false as "abort the bulk action".
        var clones = await _dataStore.ConvertSplitsToTransactions(convertables, deletePrompt);
        if (clones.Length == 0) return false;

        ApplyFiltersAndSorting();
        return true;
    }

    /// <summary>Always returns false to prevent infinite recursion.</summary>
    public bool CanGoBack => false;

    /// <summary>Always returns false to prevent infinite recursion.</summary>
    public bool CanGoForward => false;

    /// <summary>Does NOT push to history to prevent infinite recursion.</summary>
    public void GoBack() { }

    /// <summary>Does NOT push to history to prevent infinite recursion.</summary>
    public void GoForward() { }

    #endregion

    #region Navigation commands

    /// <summary>
    /// Navigates to the import view with the selected bank account pre-selected.
    /// </summary>
    [RelayCommand]
    private void NavigateToImport()
    {
        var navMessage = new ManageFilesNavigateMessage();

        UIContext.MessengerService.Send(navMessage);
    }

    #endregion

    #region Filter toggle commands


    /// <summary>
    /// Toggles the AddTransaction quick-add row above the grid.
    /// </summary>
    [RelayCommand]
    private void ToggleQuickAdd()
    {
        // Persisted through OnShowQuickAddChanged.
        ShowQuickAdd = !ShowQuickAdd;
    }



    #endregion

    #endregion

    // ---------------------------------------------------------------------
    // Quick-add field view model (rendered inside the row wrapper when
    // ShowQuickAdd is true).
    // ---------------------------------------------------------------------

    /// <summary>
    /// Lightweight holder for the AddTransaction inline form fields. Lives as a
    /// singleton on the VM so the edit state persists when the row is collapsed
    /// and reopened.
    /// </summary>
    public partial class AddTransactionFormViewModel : ViewModelBase
    {
        [ObservableProperty]
        private DateTime _date = DateTime.Today;

        [ObservableProperty]
        private string _payee = string.Empty;

        [ObservableProperty]
        private string _category = string.Empty;

        [ObservableProperty]
        private string _memo = string.Empty;

        [ObservableProperty]
        private decimal _amount;
    }
}
