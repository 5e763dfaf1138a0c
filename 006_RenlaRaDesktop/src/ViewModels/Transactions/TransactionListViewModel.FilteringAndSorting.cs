using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Application.Payees.Queries.GetMostUsedPayees;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Desktop.Services.Transactions;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.Views.Banking;
using MediatR;

namespace RenlaRa.Desktop.ViewModels.Transactions;

public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private void ApplyFiltersAndSorting()
    {
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadTransactionsAsync(true);
            return;
        }

        // Cancel any previous in-flight filter operation — sequential filtering guarantee
        _filterCts?.Cancel();
        var cts = new CancellationTokenSource();
        // Each run owns its own token source. A newer call cancels this one, and every stage
        // checks only its own captured token, so a stale background pass can never replace the
        // results of a newer one.
        _filterCts = cts;
        var token = cts.Token;

        IsLoading = true;

        // Show busy cursor immediately on UI thread
        var busyCursor = BusyCursorScope.Enter();

        // Snapshot properties on UI thread before offloading (thread safety)
        var allTransactions = _allTransactions;
        var showSplits = ShowSplits;
        var showSplitsOnly = ShowSplitsOnly;
        var viewModeService = _viewModeService;
        var serverTotalAmount = _serverTotalAmount;
        var pageSize = FilterViewModel.SelectedPageSize?.Size;
        var currentPage = CurrentPage;
        var sortColumn = SortColumn;
        var sortAscending = SortAscending;
        // No server-side filters applied — always use client-side filtering for dropdown criteria
        var serverFiltersApplied = false;

        // Shared view-model state must not be read in here. Only the snapshot locals above are
        // used, and every UI property write happens inside the Dispatcher post below.
        _ = Task.Run(() =>
        {
            // Check cancellation before starting
            if (token.IsCancellationRequested)
            {
                // Every exit path from the background work must release the busy cursor on the UI
                // thread. A missed dispose would leave the busy cursor showing, because each run
                // enters its own scope.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => busyCursor.Dispose());
                return;
            }

            // Apply filters with serverFiltersApplied flag to prevent double filtering
            FilterViewModel.ShowSplitsActive = showSplits;
            IEnumerable<TransactionRowViewModel> filtered = FilterViewModel.ApplyFilters(allTransactions, serverFiltersApplied);

            // Filter by view mode
            if (viewModeService != null && viewModeService.CurrentMode != RenlaRa.Desktop.Services.ViewMode.All)
            {
                var isBusiness = viewModeService.CurrentMode == RenlaRa.Desktop.Services.ViewMode.Business;
                filtered = filtered.Where(t => t.IsBusiness == isBusiness);
            }

            // Filter to show only split transactions when toggle is active
            if (showSplitsOnly)
            {
                filtered = filtered.Where(t => t.IsSplit);
            }

            // Check cancellation between heavy operations
            if (token.IsCancellationRequested)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => busyCursor.Dispose());
                return;
            }

            // Sort
            var sorted = ApplySortingToEnumerable(filtered).ToList();

            // Calculate counts and totals before pagination
            var totalFilteredCount = sorted.Count;
            var filteredTotalAmount = sorted.Sum(t => t.Amount);

            // Apply client-side pagination
            var pageSizeValue = pageSize ?? sorted.Count;
            var pageNum = currentPage;
            // Clamping the start index keeps Skip within range when CurrentPage points past the
            // end of a shrunken result, which yields an empty page rather than an error. Example:
            // 45 rows, page size 20, page 4 gives start min(60, 45) = 45, so nothing is shown.
            // With no page size selected, the page size is the full count, so page 1 shows
            // everything.
            var startIndex = Math.Min((pageNum - 1) * pageSizeValue, sorted.Count);
            var pageItems = sorted.Skip(startIndex).Take(pageSizeValue).ToList();
            // Rows that fall before this page in date order still count toward its running balances.
            var pageRows = new HashSet<TransactionRowViewModel>(pageItems);
            var firstPageDate = pageItems.Count > 0 ? pageItems.Min(p => p.Date) : default;
            var balanceBeforePage = sortColumn == "Date"
                ? (sortAscending ? sorted.Take(startIndex) : sorted.Skip(startIndex + pageItems.Count)).Sum(t => t.Amount)
                : sorted.Where(t => !pageRows.Contains(t) && t.Date < firstPageDate).Sum(t => t.Amount);

            // Check cancellation before final conversion
            if (token.IsCancellationRequested)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => busyCursor.Dispose());
                return;
            }

            // Reset global filter flag
            FilterViewModel.ShowSplitsActive = false;

            var expandedPage = new List<TransactionRowViewModel>(pageItems.Count);
            foreach (var txn in pageItems)
            {
                // Checked state is cleared for every row on the page, including parent rows that
                // are replaced by their split lines. This way, no hidden row stays selected.
                txn.IsChecked = false; // Reset checkbox state when collection is rebuilt
                if (showSplits && txn.IsSplit)
                {
                    if (txn.SplitTooltipItems?.Count > 0)
                    {
                        var splitDisplayRows = new List<TransactionRowViewModel>();

                        for (var i = 0; i < txn.SplitTooltipItems.Count; i++)
                        {
                            var splitItem = txn.SplitTooltipItems[i];
                            // SplitDtos may be shorter than the tooltip list or missing. In that
                            // case the display row is built with a null DTO rather than indexing
                            // out of range.
                            var splitDto = txn.SplitDtos != null && i < txn.SplitDtos.Count
                                ? txn.SplitDtos[i]
                                : null;

                            // Create display-only VM for this split line (not added to _allTransactions)
                            var splitDisplayVm = TransactionRowViewModel.CreateSplitLineDisplayRow(
                                txn, i, splitItem, splitDto);

                            splitDisplayRows.Add(splitDisplayVm);
                        }

                        // Apply client-side filters to split lines
                        var filteredLines = FilterViewModel.ApplyFilters(splitDisplayRows, serverFiltersAlreadyApplied: true);
                        // Split lines go through the non-dropdown filters only. If every line is
                        // filtered out, the parent contributes no rows at all, because of the
                        // continue below.
                        expandedPage.AddRange(filteredLines);
                        continue;
                    }
                    // If split but no tooltip items yet, show the main row as-is
                }
                expandedPage.Add(txn);
            }

            // Check cancellation before UI update
            if (token.IsCancellationRequested)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => busyCursor.Dispose());
                return;
            }

            // Build the new ObservableCollection off the UI thread, then atomically
            // replace it. This avoids clearing the existing collection on the UI thread.
            var newCollection = new ObservableCollection<TransactionRowViewModel>(expandedPage);

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // Cancellation is checked again here, on the UI thread. A newer run may have
                // started after this post was queued, and applying this collection would overwrite
                // its newer results.
                if (token.IsCancellationRequested)
                {
                    busyCursor.Dispose();
                    return;
                }

                AllChecked = false;
                // The collection is replaced as a whole, not cleared and refilled, so the grid
                // sees one reset instead of many per-item notifications.
                Transactions = newCollection;

                // Set count/total properties BEFORE marking IsLoading = false
                TotalCount = totalFilteredCount;
                // VisibleCount can be larger than the page size, because each split parent is
                // replaced by its filtered split lines. TotalCount counts only top-level rows.
                VisibleCount = Transactions.Count;
                TotalAmount = serverTotalAmount;
                FilteredTotal = filteredTotalAmount;
                // Flag for showing "Filtered: X of Y" indicator when client-side filtering reduced the set
                HasActiveClientFilter = (totalFilteredCount != allTransactions.Count);

                // Recalculate running balances based on new sort order
                _balanceBeforePage = balanceBeforePage;
                RecalculateRunningBalances();
                OnPropertyChanged(nameof(SummaryText));
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
                OnPropertyChanged(nameof(PendingCount));
                OnPropertyChanged(nameof(HasPendingTransactions));
                OnPropertyChanged(nameof(CheckedPendingCount));
                OnPropertyChanged(nameof(HasCheckedPendingTransactions));
                OnPropertyChanged(nameof(CheckedCount));
                OnPropertyChanged(nameof(HasCheckedTransactions));

                RefreshBulkCategoryOptions();
                RefreshBulkPayeeOptions();

                // Update pagination buttons with new count
                GoNextPageCommand.NotifyCanExecuteChanged();
                GoPreviousPageCommand.NotifyCanExecuteChanged();

                // IsLoading is cleared last so bindings that depend on it see the counts and
                // totals already updated.
                IsLoading = false;
                busyCursor.Dispose();
            });
        });

        // Update the AI assistant count
        _ = RefreshAssistantCountAsync();
    }

    private IEnumerable<TransactionRowViewModel> ApplySortingToEnumerable(IEnumerable<TransactionRowViewModel> transactions)
    {
        return TransactionSortComparer.Sort(transactions, SortColumn, SortAscending,
            t => t.Date,
            t => t.Id,
            t => t.Payee,
            t => t.AccountName,
            t => t.Category,
            t => t.Amount,
            t => t.Status,
            t => t.Memo,
            t => t.CheckNumber);
    }

    [RelayCommand]
    private void SortBy(string column)
    {
        if (!AllowSorting)
        {
            LogDebug("Sorting blocked - AllowSorting is disabled");
            return;
        }

        if (SortColumn == column)
        {
            // Same column - toggle direction
            SortAscending = !SortAscending;
        }
        else
        {
            // New column - set column and default direction
            SortColumn = column;
            // Date: Recent First setting determines initial direction
            // Amount: descending (biggest at top) initially
            // Others: ascending initially
            SortAscending = column == "Date" ? !RecentFirst : column != "Amount";
        }

        ApplyFiltersAndSorting();
    }

    private void ResetToDefaultSort()
    {
        SortColumn = "Date";
        SortAscending = !RecentFirst;
        ApplyFiltersAndSorting();
        LogDebug("Sort reset to default (Date {Direction})", RecentFirst ? "descending" : "ascending");
    }

    [RelayCommand]
    private async Task FilterByAccountAsync(AccountFilterItem? filter)
    {
        if (filter == null) return;

        LogInfo("[FilterByAccount] Filter selected: Name={Name}, Id={Id}", filter.Name, filter.Id?.ToString() ?? "null");

        _filterAccountId = filter.Id;
        CurrentAccountFilter = filter.Name;

        // Fetch account opening balance for running balance calculation
        if (filter.Id is Guid accountId)
        {
            var account = await _mediator.Send(new GetAccountByIdQuery(accountId));
            // If the account lookup returns null, the opening balance falls back to 0 and the type
            // is cleared, so running balances still start from a defined value.
            _filterAccountOpeningBalance = account?.OpeningBalance ?? 0m;
            _filterAccountType = account?.AccountType;
            LogInfo("[FilterByAccount] Got opening balance: {OpeningBalance} for account {AccountName}",
                _filterAccountOpeningBalance, account?.Name ?? "Unknown");
        }
        else
        {
            _filterAccountOpeningBalance = 0m;
            _filterAccountType = null;
            LogInfo("[FilterByAccount] No account ID - setting opening balance to 0");
        }

        UpdateColumnHeaders();
        // The reload happens after the opening balance is stored, so the balance recalculation
        // that follows the reload sees the new account's starting value.
        await LoadTransactionsAsync();
    }

    [RelayCommand]
    private void ToggleAllChecked()
    {
        var newState = !AllChecked;
        AllChecked = newState;
        foreach (var transaction in Transactions)
        {
            // Split display rows are never checked by select-all, so bulk actions only reach real
            // transactions.
            if (!transaction.IsSplitLineDisplay)
                transaction.IsChecked = newState;
        }
        OnPropertyChanged(nameof(CheckedCount));
        OnPropertyChanged(nameof(HasCheckedTransactions));
    }

    private void UpdateAllCheckedState()
    {
        if (Transactions.Count == 0)
        {
            AllChecked = false;
            return;
        }

        // This includes split display rows, which select-all leaves unchecked. When any are shown,
        // AllChecked stays false after a select-all.
        AllChecked = Transactions.All(t => t.IsChecked);
    }

    /// <summary>
    /// Populates available categories for each transaction row using default ordering.
    /// Uses cached categories if available, loads from database if not.
    /// </summary>
    public async Task PopulateCategoriesForRowAsync(TransactionRowViewModel row)
    {
        row.AvailableCategories.Clear();

        if (_cachedCategories.Count == 0)
        {
            // An empty cache causes a reload on every call. If the database has no categories,
            // each row triggers another load.
            await LoadCategoriesFromDatabaseAsync();
        }

        foreach (var category in _cachedCategories)
        {
            row.AvailableCategories.Add(category);
        }
    }

    /// <summary>
    /// Populates available categories for row using cached list (synchronous fallback).
    /// </summary>
    public void PopulateCategoriesForRow(TransactionRowViewModel row)
    {
        row.AvailableCategories.Clear();

        if (_cachedCategories.Count == 0)
        {
            // Fallback: trigger async load but don't block
            _ = LoadCategoriesFromDatabaseAsync();
        }

        // Populate from cache
        foreach (var category in _cachedCategories)
        {
            row.AvailableCategories.Add(category);
        }
    }

    private async Task SaveSplitRowAsync(TransactionRowViewModel row)
    {
        // Split edits are addressed by parent id plus line index. Without both, nothing can be
        // saved, so the edit is rolled back.
        if (row.ParentTransaction == null || row.SplitLineIndex == null)
        {
            row.CancelEdit();
            ShowWarning("Cannot determine the parent transaction for this split.");
            return;
        }

        try
        {
            var categoryChanged = row.CategoryId != row.OriginalCategoryId;
            var memoChanged = row.Memo != row.OriginalMemo;
            var payeeChanged = row.Payee != row.OriginalPayee;
            // This is captured before saving, because MarkAsSaved may overwrite the original
            // values used for this check.
            var wasUncategorized = row.OriginalCategoryId == null;

            var success = await _mediator.Send(new UpdateTransactionSplitCategoryCommand(
                row.ParentTransaction.Id,
                row.SplitLineIndex.Value,
                row.CategoryId,
                UpdateCategory: categoryChanged,
                Memo: memoChanged ? row.Memo : null,
                UpdateMemo: memoChanged,
                PayeeDisplayName: payeeChanged ? row.Payee : null));

            if (!success)
            {
                row.CancelEdit();
                ShowWarning("Failed to update split. The transaction may have been modified.");
                return;
            }

            // Update the parent transaction state if needed — only for actual field changes
            row.MarkAsSaved();
            if (categoryChanged)
            {
                // The parent tooltip is updated in place so the collapsed view matches the edit
                // without a reload.
                row.ParentTransaction.UpdateSplitTooltipCategory(row.SplitLineIndex.Value, row.Category ?? "Uncategorized");
            }
            if (payeeChanged)
            {
                row.ParentTransaction.Payee = row.Payee;
            }

            // Invalidate cache so navigating away and back fetches fresh data from database
            _cacheInvalidationService?.InvalidateAll("SplitInlineEdit");

            LogInfo("[InlineSave] SUCCESS — Split saved: ParentId={ParentId}, SplitIndex={SplitIndex}, CategoryChanged={CategoryChanged}, MemoChanged={MemoChanged}, PayeeChanged={PayeeChanged}",
                row.ParentTransaction.Id, row.SplitLineIndex.Value, categoryChanged, memoChanged, payeeChanged);

            // Auto-apply: if category was just assigned to a previously Uncategorized split,
            // apply the same category to other matching splits by Payee
            if (categoryChanged && wasUncategorized && row.CategoryId != null)
            {
                // Auto-apply runs only on the first categorisation of a line. Changing one
                // category to another does not spread to other lines.
                await AutoApplyCategoryToMatchingSplitsAsync(row);
            }
        }
        catch (Exception ex)
        {
            row.CancelEdit();
            row.HasValidationErrors = true;
            row.ValidationMessage = $"Save failed: {ex.Message}";
            HandleOperationError(ex, "save split inline", showNotification: true);
        }
    }

    private async Task AutoApplyCategoryToMatchingSplitsAsync(TransactionRowViewModel sourceRow)
    {
        var payee = sourceRow.Payee;
        if (string.IsNullOrWhiteSpace(payee) || sourceRow.CategoryId == null)
            return;

        // Find other split display rows with the same payee (case-insensitive) that are Uncategorized
        var matchingRows = Transactions
            .Where(t => t.IsSplitLineDisplay 
                     && t != sourceRow 
                     && t.CategoryId == null
                     && t.ParentTransaction != null 
                     && t.SplitLineIndex != null
                     && string.Equals(t.Payee, payee, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (matchingRows.Count == 0)
            return;

        var applied = 0;
        foreach (var match in matchingRows)
        {
            try
            {
                // Each match is saved separately. A failure is logged and skipped, so earlier
                // successes stay applied and the count reports only the successes.
                var success = await _mediator.Send(new UpdateTransactionSplitCategoryCommand(
                    match.ParentTransaction!.Id,
                    match.SplitLineIndex!.Value,
                    sourceRow.CategoryId,
                    UpdateCategory: true));

                if (success)
                {
                    // Update the display VM
                    match.CategoryId = sourceRow.CategoryId;
                    match.Category = sourceRow.Category;
                    // Update the parent tooltip
                    match.ParentTransaction.UpdateSplitTooltipCategory(
                        match.SplitLineIndex!.Value, sourceRow.Category ?? "Uncategorized");
                    applied++;
                }
            }
            catch (Exception ex)
            {
                LogWarning("Failed to auto-apply category to split: ParentId={ParentId}, SplitIndex={SplitIndex}: {Error}",
                    match.ParentTransaction!.Id, match.SplitLineIndex!.Value, ex.Message);
            }
        }

        // The cache is invalidated only when at least one line changed.
        if (applied > 0)
        {
            _cacheInvalidationService?.InvalidateAll("SplitCategoryAutoApply");
            ShowSuccess($"Category applied to {applied} other matching split{(applied == 1 ? "" : "s")}.");
            LogInfo("[SplitAutoApply] Applied category {Category} to {Count} matching splits for payee '{Payee}'",
                sourceRow.Category, applied, payee);
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        _cacheInvalidationService?.InvalidateAll("ManualRefresh");
        await LoadTransactionsAsync();
        ShowSuccess("Transactions refreshed");
    }

    public void ShowReconciledEditWarning()
    {
        ShowWarning("Cannot edit date or amount on a reconciled transaction. Payee, memo, category, and check# can be changed.");
    }

    public bool IsReconciledEditingUnlocked => _userPreferencesService?.UnlockReconciledTransactions ?? false;

    private decimal _balanceBeforePage;

    /// <summary>
    /// Recalculates running balances for all transactions in the current sort order.
    /// When filtering by account, starts from the account's opening balance.
    /// Running balance is only meaningful when sorted by Date (current behavior).
    /// </summary>
    public void RecalculateRunningBalances()
    {
        // An explicit account filter chosen through the command takes priority over the filter
        // panel's selection.
        var filterAccountId = _filterAccountId ?? FilterViewModel.SelectedAccount?.Id;
        LogInfo("[RunningBalance] RecalculateRunningBalances called. filterAccountId={FilterAccountId}, TransactionCount={Count}",
            filterAccountId?.ToString() ?? "null", Transactions.Count);

        if (Transactions.Count == 0) return;

        // Start from account-level opening balance + pre-filter component.
        // When the display is filtered by a pre-date, _balanceBeforeFilterStart holds the sum of
        // all transactions between opening date and the filter start date. This ensures the
        // first filtered transaction's running balance reflects ALL prior activity.
        // _balanceBeforePage adds the filtered rows that fall before the current page.
        var initialBalance = _filterAccountOpeningBalance + _balanceBeforeFilterStart + _balanceBeforePage;
        LogInfo("[RunningBalance] Starting from opening balance: {OpeningBalance} (account={AccountOpening}, preFilter={PreFilter})",
            initialBalance, _filterAccountOpeningBalance, _balanceBeforeFilterStart);

        decimal runningBalance;
        // Only ascending Date order lets the rows be walked as they are. Any other order,
        // including Date descending, has the calculator sort its own date/id order first.
        if (SortColumn == "Date" && SortAscending)
        {
            // Already sorted by date — skip sorting step for performance
            runningBalance = RunningBalanceCalculator.CalculatePreSorted(
                Transactions,
                initialBalance,
                t => t.Amount,
                (t, balance) => t.RunningBalance = balance);
        }
        else
        {
            // Sorted by other columns or Date descending — full sort needed
            runningBalance = RunningBalanceCalculator.Calculate(
                Transactions,
                initialBalance,
                t => t.Date,
                t => t.Id,
                t => t.Amount,
                (t, balance) => t.RunningBalance = balance);
        }

        LogInfo("[RunningBalance] Calculated {Count} running balances, final balance: {FinalBalance}",
            Transactions.Count, runningBalance);
    }

    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var transaction in Transactions)
        {
            transaction.IsChecked = false;
        }
        AllChecked = false;
        OnPropertyChanged(nameof(CheckedCount));
        OnPropertyChanged(nameof(HasCheckedTransactions));
    }

    [RelayCommand]
    private void FocusSearch()
    {
    }

    /// <summary>
    /// Launches the payee lookup dialog for the given transaction.
    /// </summary>
    [RelayCommand]
    private async Task LookupPayeeAsync(TransactionRowViewModel? transaction)
    {
        if (transaction == null || _chatAIService == null)
            return;

        var isSplitRow = transaction.IsSplitLineDisplay;
        // For a split row, the lookup is shown against the parent, while the category result is
        // written back to the split line itself.
        var splitRow = isSplitRow ? transaction : null;

        // For split line rows, we need the parent transaction to pass to the dialog
        if (isSplitRow && transaction.ParentTransaction == null)
            return;

        var lookupTransaction = isSplitRow ? transaction.ParentTransaction! : transaction;

        // Use the row's current edit values (may be unsaved)
        var payee = lookupTransaction.Payee;
        if (string.IsNullOrWhiteSpace(payee))
            return;

        // For split rows with a memo, look up the split line's memo instead of the parent's payee
        string? memo = null;
        if (isSplitRow && !string.IsNullOrWhiteSpace(transaction.Memo))
        {
            memo = lookupTransaction.Memo;
            // A split line's own memo becomes the lookup text. The parent's memo is passed along
            // as context.
            payee = transaction.Memo;
        }

        // Create dialog ViewModel immediately (no blocking operations)
        var viewModel = new PayeeLookupDialogViewModel(
            _chatAIService,
            _mediator,
            payee,
            lookupTransaction.Memo,
            memo);

        // Track whether a category was applied via the dialog callback —
        // this is more reliable than comparing transaction values which
        // may already reflect the edit before the dialog opens.
        var categoryApplied = false;
        var targetRow = splitRow ?? lookupTransaction;
        // This callback is the only signal that a category was chosen. Saving below depends on
        // this flag, not on comparing values.
        viewModel.OnCategoryApplied = (categoryId, categoryPath) =>
        {
            targetRow.CategoryId = categoryId;
            targetRow.Category = categoryPath;
            categoryApplied = true;
        };

        // Create dialog
        var dialog = new PayeeLookupDialog
        {
            DataContext = viewModel
        };

        // Start provider queries without awaiting them
        viewModel.QueryAllProvidersAsync();

        // Show dialog as modal
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (mainWindow != null)
        {
            // Without a main window, Show does not wait, so categoryApplied is usually still false
            // and nothing is saved afterwards.
            await dialog.ShowDialog(mainWindow);
        }
        else
        {
            dialog.Show();
        }

        if (categoryApplied)
        {
            try
            {
                if (isSplitRow)
                {
                    // Save category to split line (not parent transaction)
                    if (splitRow?.ParentTransaction != null && splitRow.SplitLineIndex.HasValue)
                    {
                        await _mediator.Send(new UpdateTransactionSplitCategoryCommand(
                            splitRow.ParentTransaction.Id,
                            splitRow.SplitLineIndex.Value,
                            targetRow.CategoryId,
                            UpdateCategory: true));
                        _cacheInvalidationService?.InvalidateAll("SplitPayeeLookup");
                        // Auto-apply same category to other matching splits
                        if (targetRow.CategoryId.HasValue)
                            await AutoApplyCategoryToMatchingSplitsAsync(targetRow);
                    }
                }
                else if (lookupTransaction.Id != Guid.Empty)
                {
                    await _mediator.Send(new UpdateTransactionCommand(
                        lookupTransaction.Id,
                        new UpdateTransactionRequest
                        {
                            CategoryId = lookupTransaction.CategoryId,
                        },
                        false));
                }
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Failed to save category from payee lookup");
            }
        }
    }

    // ============================================================
    // PAYEE AUTOCOMPLETE SUPPORT
    // ============================================================

    /// <summary>
    /// Gets payee name suggestions from unique payee names in the loaded transactions
    /// plus payee names from the PayeeMaster table.
    /// Used by the payee autocomplete dropdown in the transaction register.
    /// </summary>
    public IList<string> PayeeSuggestions
    {
        get => _payeeSuggestions;
        private set => SetProperty(ref _payeeSuggestions, value);
    }

    /// <summary>
    /// Reloads payee suggestions from the in-memory transaction collection and the PayeeMaster table.
    /// </summary>
    private async void RefreshPayeeSuggestions()
    {
        // Collect unique payee names from the in-memory transaction collection (fast)
        var localNames = _allTransactions
            .Where(t => !string.IsNullOrWhiteSpace(t.Payee))
            .Select(t => t.Payee)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        // Also load payee names from PayeeMaster table
        IEnumerable<string> masterNames = Array.Empty<string>();
        try
        {
            var masterPayees = await _mediator.Send(
                new GetMostUsedPayeesQuery(5000));
            masterNames = masterPayees
                .Select(p => p.Name);
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Failed to load PayeeMaster names for autocomplete suggestions");
        }

        // Combine local + master names, deduplicate, sort alphabetically
        PayeeSuggestions = localNames
            .Union(masterNames, StringComparer.OrdinalIgnoreCase)
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
