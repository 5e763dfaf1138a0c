using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using Avalonia.Data;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Attachments.Queries.GetAttachmentsByEntity;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.GetAccountBalanceBeforeDate;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// View model for transaction list and management.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region INavigationAware

    // Uses void — infrastructure contract. Internal methods are async (Tasks
    // run without blocking the calling thread).
    public void OnNavigatedTo(object? parameter) => _ = OnNavigatedToAsync(parameter);

    /// <summary>
    /// Dirty state is cleared before reloading; if the load then fails the view is not marked dirty
    /// again, and a later staleness refresh or manual load is needed.
    /// </summary>
    private async Task OnNavigatedToAsync(object? parameter)
    {
        // Handle cache invalidation - reload if data is dirty
        if (_needsReload)
        {
            Logger?.LogInformation("[TransactionList] Reloading due to cache invalidation");
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
            // Don't skip account refresh on cache invalidation reload — balances depend on transaction data
        }

        // Load view preferences before applying the navigation parameter.
        _isLoadingPreferences = true;
        // While _isLoadingPreferences is set, change handlers such as OnFilterExpandedChanged skip
        // writing, so restoring values does not save them straight back.
        try
        {
            if (_userPreferencesService != null)
            {
                await _userPreferencesService.ReloadAsync();

                ShowQuickAdd = _userPreferencesService.GetPreference<bool>("TransactionView.ShowQuickAdd", false);
                FilterViewModel.IsExpanded = _userPreferencesService.GetPreference<bool>("TransactionView.FilterExpanded", true);

                ShowMemoColumn = _userPreferencesService.GetPreference<bool>("TransactionView.ShowMemoColumn", false);
                ShowTagsColumn = _userPreferencesService.GetPreference<bool>("TransactionView.ShowTagsColumn", false);
                ShowSplits = _userPreferencesService.GetPreference<bool>("TransactionView.ShowSplits", false);
                RecentFirst = _userPreferencesService.GetPreference<bool>("TransactionView.RecentFirst", true);
                // Sort direction is derived from RecentFirst. With RecentFirst true the list sorts
                // descending, so the newest entries appear first.
                SortAscending = !RecentFirst;
            }

            // Load other global preferences
            if (_desktopSettingsService != null)
            {
                AmountDisplayMode = _desktopSettingsService.AmountDisplayMode;
            }
        }
        finally
        {
            _isLoadingPreferences = false;
        }

        // Apply account navigation (from accounts list drill-through).
        if (parameter is Guid accountId)
        {
            // The account filter is applied client-side from the all-account data. Only opening
            // balance, type and name are taken from the account query, and an unknown id falls
            // back to "All Accounts" with a zero opening balance.
            _filterAccountId = accountId;
            _cachedCategories.Clear();
            var account = await _mediator.Send(new GetAccountByIdQuery(accountId));
            CurrentAccountFilter = account?.Name ?? "All Accounts";
            _filterAccountOpeningBalance = account?.OpeningBalance ?? 0m;
            _filterAccountType = account?.AccountType;

            UpdateColumnHeaders();
        }
        else if (parameter is string filterType && filterType == "uncategorized")
        {
            _filterAccountId = null;
            _cachedCategories.Clear();
            _filterAccountOpeningBalance = 0m;
            _filterAccountType = null;
            CurrentAccountFilter = "All Accounts";
            // Only this branch sets UncategorizedOnly; the other branches leave it untouched, so
            // it stays set from an earlier uncategorized navigation.
            FilterViewModel.UncategorizedOnly = true;
            UpdateColumnHeaders();
        }
        else
        {
            _filterAccountId = null;
            _cachedCategories.Clear();
            _filterAccountOpeningBalance = 0m;
            _filterAccountType = null;
            CurrentAccountFilter = "All Accounts";
            UpdateColumnHeaders();
        }

        // Loads with the default flags, so accounts and categories are refreshed and a covering
        // cache can still be reused.
        await LoadTransactionsAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Called when navigating away from this view.
    /// Cancels any pending search debounce timer.
    /// </summary>
    public void OnNavigatedFrom()
    {
        // Disposing the timer drops a pending debounced search so it cannot fire after the view is
        // left.
        _searchDebounceTimer?.Dispose();
        _searchDebounceTimer = null;
    }

    #endregion

    public bool ShouldCache => true; // Transaction list data should be cached

    public void OnRestoredFromCache()
    {
        // If data was invalidated while cached, reload
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
            // The load is started without awaiting; its own catch reports failures, so this method
            // returns at once.
            _ = LoadTransactionsAsync();
            return;
        }

        // Auto-refresh if data is stale (older than threshold)
        if (DateTime.UtcNow - _lastLoadTime > StalenessThreshold)
        {
            _ = LoadTransactionsAsync();
        }
    }

    /// <summary>
    /// Persists the expanded state of the filter panel.
    /// </summary>
    private void OnFilterExpandedChanged(bool isExpanded)
    {
        // Skipped while preferences are being restored, and when there is no preferences service.
        // The save is started without awaiting, so a failed save is not reported here.
        if (_isLoadingPreferences || _userPreferencesService == null) return;

        _userPreferencesService.SetPreference("TransactionView.FilterExpanded", isExpanded);
        _ = _userPreferencesService.SaveAsync();
    }

    #region Transaction Tags Editor

    /// <summary>
    /// Opens the tags editor dialog for the specified transaction.
    /// </summary>
    [RelayCommand]
    private void OpenTagsEditor(TransactionRowViewModel? transaction)
    {
        if (transaction == null) return;

        _transactionForTagsEdit = transaction;

        TagsEditorViewModel = new TagsEditorViewModel(
            onSave: OnTagsSaved,
            onCancel: OnTagsCancelled
        );

        // Open editor with only the tags currently on this transaction
        TagsEditorViewModel.Open(
            description: transaction.Payee,
            existingTags: transaction.TagNames,
            availableTags: GetAllAvailableTags()
        );

        IsTagsDialogOpen = true;
    }

    /// <summary>
    /// Gets all unique tags used across all transactions.
    /// </summary>
    private IEnumerable<string> GetAllAvailableTags()
    {
        // Tags are deduplicated ignoring case, so "Food" and "food" appear once. The casing kept
        // is whichever occurs first in the list.
        return _allTransactions
            .SelectMany(t => t.TagNames)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(t => t)
            .ToList();
    }

    /// <summary>
    /// Called when tags are saved in the editor.
    /// </summary>
    private void OnTagsSaved(List<string> tags)
    {
        if (_transactionForTagsEdit != null)
        {
            // Update the transaction's tags in the UI
            _transactionForTagsEdit.SetTags(tags);

            // Persist the changes to the database
            _ = SaveTransactionTagsAsync(_transactionForTagsEdit.Id, tags);
        }

        CloseTagsDialog();
    }

    /// <summary>
    /// Called when the tags dialog is cancelled.
    /// </summary>
    private void OnTagsCancelled()
    {
        CloseTagsDialog();
    }

    /// <summary>
    /// Closes the tags dialog.
    /// </summary>
    private void CloseTagsDialog()
    {
        IsTagsDialogOpen = false;
        TagsEditorViewModel = null;
        _transactionForTagsEdit = null;
    }

    /// <summary>
    /// Saves transaction tags to the database.
    /// </summary>
    private async Task SaveTransactionTagsAsync(Guid transactionId, List<string> tags)
    {
        try
        {
            var request = new UpdateTransactionRequest
            {
                TagNames = tags
            };

            // Only TagNames is set on the request.
            await _mediator.Send(new UpdateTransactionCommand(transactionId, request));
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to save tags for transaction {TransactionId}", transactionId);
        }
    }

    #endregion

    [RelayCommand]
    private async Task LoadTransactions() => await LoadTransactionsAsync();

    /// <summary>
    /// Loads transactions, serving them from the in-memory cache when it covers the
    /// requested date range and otherwise fetching them from the database.
    /// </summary>
    /// <param name="skipAccountRefresh">When true, skips LoadAccountFiltersAsync and
    /// LoadCategoriesFromDatabaseAsync.</param>
    /// <param name="forceReload">When true, forces a database fetch even if
    /// the cache covers the requested date range.</param>
    private async Task LoadTransactionsAsync(bool skipAccountRefresh = false, bool forceReload = false)
    {
        // Cancelling the previous token makes any older load still in flight bail out at its next
        // cancellation check, so only the most recent load writes _allTransactions and the grid.
        // The new source is stored before any await so a load started meanwhile cancels this one.
        _loadCts?.Cancel();
        var cts = new CancellationTokenSource();
        _loadCts = cts;

        IsLoading = true;
        _isLoadingData = true;
        ClearError();

        var busyCursor = BusyCursorScope.Enter();
        try
        {
            if (!skipAccountRefresh)
            {
                // Load account filters
                await LoadAccountFiltersAsync();

                // Reload categories (after accounts, so account exclusions are enforced)
                _cachedCategories.Clear();
                await LoadCategoriesFromDatabaseAsync();
            }

            // Account and category refresh can take long enough for a newer load to start;
            // checking here stops a superseded load from touching the cache or the shared list.
            if (cts.Token.IsCancellationRequested) return;

            // ---- Step 1: Determine if cache covers requested date range ----
            var (filterStart, filterEnd) = FilterViewModel.GetDateRange();

            // A cache hit requires the whole requested range to fall inside the range last loaded;
            // any wider range falls through to a server fetch that replaces the cache.
            var cacheCovers = _dataCache.CoversDateRange(filterStart, filterEnd);

            if (cacheCovers && !forceReload)
            {
                // CACHE HIT: Wire the shared list reference (no copy) and filter client-side.
                // Do NOT call _allTransactions.Clear() — that would wipe the cache itself.
                _allTransactions = _dataCache.MasterList;
                _serverTotalAmount = _dataCache.ServerTotalAmount;
                // Reset on every load so a running balance never reuses the pre-start balance of a
                // previously filtered account. It stays zero when no account is filtered or no
                // date range applies.
                _balanceBeforeFilterStart = 0m;

                // Only query for pre-filter balance when account filter is active
                var cacheDateRange = GetCurrentDateRange();
                if (_filterAccountId.HasValue && cacheDateRange != null)
                {
                    _balanceBeforeFilterStart = await _mediator.Send(
                        new GetAccountBalanceBeforeDateQuery(_filterAccountId.Value, cacheDateRange.Start));
                }

                // Cleared before the UI pass so filtering and sorting treat the data as settled;
                // the finally block clears it again for the other exit paths.
                _isLoadingData = false;
                await Dispatcher.UIThread.InvokeAsync(ApplyFiltersAndSorting);
                return;
            }

            // CACHE MISS: Fetch from server — only within the filtered date range.
            var dateRange = GetCurrentDateRange();

            // Every client-side filter is left null or false so one fetch can serve any later
            // filter change within the same date range from cache. The page size is set high so
            // that in practice the whole range comes back in one page.
            var query = new SearchTransactionsQuery(
                AccountId: null, // Always fetch all accounts — AccountId applied client-side
                DateRange: dateRange,
                MinAmount: null,
                MaxAmount: null,
                SearchText: null, // Always fetch all, filter client-side
                PayeeContains: null,
                CategoryId: null,
                BusinessType: null,
                Status: null,
                Page: 1,
                PageSize: 100000
            );

            PagedResult<TransactionListItemDto> result;
            using (_perfMetrics?.TimeOperation("LoadTransactions"))
            {
                result = await _mediator.Send(query);
            }

            // Checked after the slow query so an outdated result never replaces the rows or the
            // cache.
            if (cts.Token.IsCancellationRequested) return;

            // Process rows on background thread
            _allTransactions = await Task.Run(() => result.Items
                .Where(t =>
                {
                    // GetAccountType is called per row, so the account list must already be
                    // loaded. When skipAccountRefresh is true it relies on the list from an
                    // earlier load.
                    var accountType = GetAccountType(t.AccountId);
                    return accountType is not ("Investment" or "Credit");
                })
                .Select(CreateTransactionRowViewModel)
                .ToList());
            // Invoice links are attached before the list goes into the cache, so cache hits later
            // serve rows that already carry their links.
            await LoadInvoiceLinksAsync(_allTransactions, cts.Token);

            // Log load completion for diagnostics
            LogInfo("Loaded {Count} transactions", result.Items.Count);

            var splitCount = _allTransactions.Count(t => t.IsSplit);

            // Collect unique categories
            var categories = _allTransactions
                .Where(t => !string.IsNullOrEmpty(t.Category))
                .Select(t => t.Category)
                .Distinct()
                .OrderBy(c => c)
                .ToList();

            // ---- Populate progressive cache ----
            var totalAmount = result.TotalAmount;
            // The cache records the filter range it was filled for; CoversDateRange compares later
            // requests against exactly this range.
            _dataCache.Load(_allTransactions, filterStart, filterEnd, totalAmount, _accountNameLookup);
            _serverTotalAmount = totalAmount;
            _balanceBeforeFilterStart = 0m;

            if (_filterAccountId.HasValue && dateRange != null)
            {
                _balanceBeforeFilterStart = await _mediator.Send(
                    new GetAccountBalanceBeforeDateQuery(_filterAccountId.Value, dateRange.Start));
                LogInfo("[RunningBalance] Date filter active, balance before {StartDate}: {Balance}",
                    dateRange.Start, _balanceBeforeFilterStart);
            }

            // The balance query is another await, so a newer load may have started during it; this
            // check keeps this load from rendering over it.
            if (cts.Token.IsCancellationRequested) return;

            // Single UI update — fully populate and render the transaction grid
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                ApplyFiltersAndSorting();
            });
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer load — exit silently.
        }
        catch (Exception ex)
        {
            // Any other failure is reported on the UI thread; the finally block still stamps
            // _lastLoadTime, so a failed load also resets the staleness clock.
            await Dispatcher.UIThread.InvokeAsync(() => HandleError(ex, "Failed to load transactions"));
        }
        finally
        {
            _isLoadingData = false;
            // This timestamp drives the staleness check in OnRestoredFromCache and is set on every
            // exit, including cancellation and early returns.
            _lastLoadTime = DateTime.UtcNow;

            busyCursor.Dispose();
        }
    }

    private async Task LoadInvoiceLinksAsync(List<TransactionRowViewModel> transactions, CancellationToken ct)
    {
        try
        {
            var ids = transactions.Select(t => t.Id).ToList();
            // An empty id list skips the query entirely. Link failures are only logged, so the
            // transactions still show without invoice links.
            if (ids.Count == 0) return;

            var invoiceLinks = await _mediator.Send(new RenlaRa.Application.Invoices.Queries.GetInvoiceLinksForTransactions.GetInvoiceLinksForTransactionsQuery(ids), ct);
            if (invoiceLinks.Count == 0) return;

            var linksByTransaction = invoiceLinks.ToLookup(l => l.TransactionId);
            foreach (var row in transactions)
            {
                var links = linksByTransaction[row.Id]
                    .Select(l => new InvoiceLinkSummary(l.InvoiceId, l.InvoiceNumber, l.Amount, l.CustomerName, l.LinkedSplitId))
                    .ToList();
                // Rows with no links keep their existing LinkedInvoices value instead of getting
                // an empty list.
                if (links.Count > 0)
                    row.LinkedInvoices = links;
            }
        }
        catch (Exception ex)
        {
            LogWarning("Failed to load invoice links: {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Loads account filters from the server.
    /// </summary>
    private async Task LoadAccountFiltersAsync()
    {
        AccountFilters.Clear();
        AccountFilters.Add(new AccountFilterItem { Id = null, Name = "All Accounts", AccountType = null });

        // The name lookup is rebuilt from active accounts only, so rows from archived accounts
        // show "Unknown Account".
        _accountNameLookup.Clear();

        var accounts = await _mediator.Send(new GetAllAccountsQuery());
        foreach (var account in accounts.Where(a => a.Status != "Archived"))
        {
            AccountFilters.Add(new AccountFilterItem { Id = account.Id, Name = account.Name, AccountType = account.AccountType });
            _accountNameLookup[account.Id] = account.Name;
        }

        // The filter panel's account list is refilled too, keeping the account filtered on selected.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            FilterViewModel.UpdateAccounts(AccountFilters);
            FilterViewModel.SelectedAccount = FilterViewModel.Accounts.FirstOrDefault(a => a.Id == _filterAccountId);
        });

        // Clear cache since account lookup changed
        _cachedCategories.Clear();
    }

    /// <summary>
    /// Creates a TransactionRowViewModel from a DTO.
    /// </summary>
    private TransactionRowViewModel CreateTransactionRowViewModel(TransactionListItemDto dto)
    {
        var accountName = _accountNameLookup.GetValueOrDefault(dto.AccountId, "Unknown Account");

        var vm = new TransactionRowViewModel(dto, accountName)
        {
            OnSelect = SelectTransaction,
            OnEditRequested = EditTransaction,
            OnDeleteRequested = DeleteTransaction,
            OnDuplicateRequested = DuplicateTransaction,
            OnToggleStatusRequested = ToggleTransactionStatus,
            OnGoToAccountRequested = GoToTransactionAccount,
            AccountNameLookup = id => _accountNameLookup.GetValueOrDefault(id)
        };

        if (!vm.IsTransfer)
        {
            vm.Category = FormatCategoryPath(vm.Category);
        }

        // Any change to a row's check box refreshes the counts and command availability that
        // depend on the checked set.
        vm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(TransactionRowViewModel.IsChecked))
            {
                OnPropertyChanged(nameof(CheckedCount));
                OnPropertyChanged(nameof(HasCheckedTransactions));
                OnPropertyChanged(nameof(CanLinkTransactions));
                OnPropertyChanged(nameof(CanSwapStatuses));
                UpdateAllCheckedState();
            }
        };

        return vm;
    }

    /// <summary>
    /// Opens the attachment preview for a transaction that has attachments.
    /// </summary>
    public async Task PreviewAttachmentsAsync(TransactionRowViewModel row)
    {
        if (!row.HasAttachments || _attachmentPreviewService == null) return;

        try
        {
            var attachments = await _mediator.Send(
                new GetAttachmentsByEntityQuery(AttachmentEntityType.Transaction, row.Id));
            if (attachments.Count == 0)
            {
                NotificationService?.ShowInfo("No attachments found for this transaction.");
                return;
            }

            await _attachmentPreviewService.PreviewAttachmentsAsync(attachments);
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to preview attachments for transaction {Id}", row.Id);
            NotificationService?.ShowError("Failed to preview attachments: " + ex.Message);
        }
    }

    private void SelectTransaction(TransactionRowViewModel transaction)
    {
        // Only one row is marked selected at a time; the previous row is cleared first.
        if (SelectedTransaction is not null && SelectedTransaction != transaction)
            SelectedTransaction.IsSelected = false;

        transaction.IsSelected = true;
        SelectedTransaction = transaction;
    }

    /// <summary>
    /// async void because the row callback returns void; exceptions thrown from OpenEditorAsync are
    /// not caught here.
    /// </summary>
    private async void EditTransaction(TransactionRowViewModel transaction)
    {
        // Split line rows delegate to their parent transaction
        if (transaction.IsSplitLineDisplay)
        {
            if (transaction.ParentTransaction is not null)
            {
                await OpenEditorAsync(transaction.ParentTransaction);
            }
            return;
        }

        await OpenEditorAsync(transaction);
    }

    [RelayCommand]
    private async Task EditTransactionFromGridAsync(TransactionRowViewModel? transaction)
    {
        if (transaction is null) return;

        if (transaction.IsSplitLineDisplay)
        {
            if (transaction.ParentTransaction is not null)
            {
                await OpenEditorAsync(transaction.ParentTransaction);
            }
            return;
        }

        await OpenEditorAsync(transaction);
    }

    [RelayCommand]
    private async Task DeleteTransactionFromGridAsync(TransactionRowViewModel? transaction)
    {
        // Split line rows cannot be deleted directly.
        if (transaction is null || transaction.IsSplitLineDisplay) return;

        // Check if transaction is reconciled
        var allowReconciledModification = false;
        // A reconciled row needs the unlock setting plus its own confirmation, then the general
        // delete confirmation as well.
        if (transaction.IsReconciled)
        {
            if (!IsReconciledEditingUnlocked)
            {
                ShowWarning(
                    "Cannot delete a reconciled transaction. Enable 'Unlock Reconciled Transactions' in Settings > General to allow this.",
                    null);
                return;
            }

            var confirm = await ShowConfirmationAsync(
                "Delete Reconciled Transaction?",
                "This transaction has been reconciled. Deleting it may cause your bank reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                "Delete");

            if (!confirm)
                return;

            allowReconciledModification = true;
        }

        // Confirmation
        var confirmDelete = await ShowConfirmationAsync(
            "Delete Transaction",
            $"Are you sure you want to delete this transaction?\n\n{transaction.Payee}  {transaction.Amount:C2}\n\nThis action cannot be undone.",
            "Delete");

        if (!confirmDelete)
            return;

        try
        {
            await _mediator.Send(new DeleteTransactionCommand(
                transaction.Id,
                allowReconciledModification));

            // Invalidate cache and remove from source of truth
            _cacheInvalidationService?.InvalidateTransactions("TransactionDeleted");
            // Reset right after invalidation so this view does not also do a full reload; the
            // cache is patched in place below instead.
            _needsReload = false;

            // Remove from data cache (source of truth) so filter-and-sort doesn't re-show it
            _dataCache.RemoveTransaction(transaction.Id);
            // The running total is adjusted by the deleted amount rather than fetched again.
            _dataCache.ServerTotalAmount -= transaction.Amount;

            // Refresh from source of truth
            Transactions.Remove(transaction);
            RecomputeFromCache();

            ShowSuccess("Transaction deleted");
            LogInfo("Transaction deleted: {TransactionId}", transaction.Id);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "delete transaction");
        }
    }

    private void DeleteTransaction(TransactionRowViewModel transaction)
    {
        Console.WriteLine($"Delete transaction: {transaction.Payee}");
    }

    private void DuplicateTransaction(TransactionRowViewModel transaction)
    {
        Console.WriteLine($"Duplicate transaction: {transaction.Payee}");
    }

    private async void ToggleTransactionStatus(TransactionRowViewModel transaction)
    {
        // Don't allow toggling split line displays directly
        if (transaction.IsSplitLineDisplay)
            return;

        LogInfo("[StatusToggle] TransactionId={TransactionId}, CurrentStatus={CurrentStatus}, IsReconciled={IsReconciled}, UnlockSetting={UnlockSetting}",
            transaction.Id, transaction.Status, transaction.IsReconciled, IsReconciledEditingUnlocked);

        // Cycle: Uncleared → Cleared → Reconciled → Cleared (reconciled steps only when unlocked)
        var newStatus = transaction.Status switch
        {
            TransactionStatus.Pending => TransactionStatus.Cleared,
            TransactionStatus.Cleared => IsReconciledEditingUnlocked
                ? TransactionStatus.Reconciled
                : TransactionStatus.Pending,
            TransactionStatus.Reconciled => IsReconciledEditingUnlocked
                ? TransactionStatus.Cleared
                : TransactionStatus.Reconciled,
            _ => TransactionStatus.Pending
        };

        LogInfo("[StatusToggle] Computed newStatus={NewStatus}, willChange={WillChange}",
            newStatus, newStatus != transaction.Status);

        if (newStatus == transaction.Status)
        {
            return;
        }

        var allowReconciledModification = false;
        // Leaving the reconciled state needs confirmation and is passed on to the command as an
        // explicit permission.
        if (transaction.IsReconciled && newStatus != TransactionStatus.Reconciled)
        {
            // Changing status away from reconciled
            var confirm = await ShowConfirmationAsync(
                "Change Reconciled Status?",
                "This transaction has been reconciled. Changing its status may cause your bank reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                "Continue");

            if (!confirm)
            {
                LogInfo("[StatusToggle] User cancelled reconciled status change");
                return;
            }

            allowReconciledModification = true;
        }

        try
        {
            var request = new UpdateTransactionRequest
            {
                Status = newStatus
            };

            LogInfo("[StatusToggle] Sending UpdateTransactionCommand: TransactionId={TransactionId}, NewStatus={NewStatus}, AllowReconciledMod={AllowReconciledMod}",
                transaction.Id, newStatus, allowReconciledModification);

            await _mediator.Send(new UpdateTransactionCommand(transaction.Id, request, allowReconciledModification));
            // The row is updated only after the command succeeds, so on conflict or error it keeps
            // its old status.
            transaction.Status = newStatus;

            _cacheInvalidationService?.InvalidateTransactions("StatusToggled");

            LogInfo("[StatusToggle] SUCCESS — status changed to {NewStatus}", newStatus);
        }
        catch (RenlaRa.Application.Common.Exceptions.ConflictException ex)
        {
            LogWarning("[StatusToggle] CONFLICT — ConflictException: {Message}", ex.Message);
            ShowWarning(ex.Message, "Cannot Modify Reconciled Transaction");
        }
        catch (Exception ex)
        {
            LogWarning("[StatusToggle] ERROR — {Type}: {Message}", ex.GetType().Name, ex.Message);
            HandleOperationError(ex, "toggle transaction status");
        }
    }

    private void GoToTransactionAccount(TransactionRowViewModel transaction)
    {
        Console.WriteLine($"Go to account: {transaction.AccountName}");
    }

    [RelayCommand]
    private async Task AddTransactionAsync()
    {
        // Open transaction editor for new transaction
        await OpenEditorAsync(null);
    }

    [RelayCommand]
    private void NavigateToImport()
    {
        _navigationService.NavigateTo("Banking");
    }

    [RelayCommand]
    private void ToggleQuickAdd()
    {
        ShowQuickAdd = !ShowQuickAdd;
    }
}
