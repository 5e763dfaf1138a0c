using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Transactions.Queries.GetAccountBalanceBeforeDate;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the transaction list screen.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region Editor Commands

    /// <summary>
    /// Open the editor for a transaction.
    /// </summary>
    private async Task OpenEditorAsync(TransactionRowViewModel? transaction)
    {
        // A fresh editor is built on every open so no state carries over from a previous edit.
        EditorViewModel = new TransactionEditorViewModel(_mediator, _attachmentStorageService, null, null, null, _navigationService);
        EditorViewModel.IsReconciledStatusVisible = IsReconciledEditingUnlocked;

        if (transaction != null)
        {
            LogInfo("[EditorOpen] Loading transaction Id={TransactionId}, Payee={Payee}, Status={Status}, IsReconciled={IsReconciled}, Amount={Amount}, UnlockSetting={UnlockSetting}",
                transaction.Id, transaction.Payee, transaction.Status, transaction.IsReconciled, transaction.Amount, IsReconciledEditingUnlocked);
            await EditorViewModel.LoadTransactionAsync(transaction);
            LogInfo("[EditorOpen] After LoadTransactionAsync: WasReconciledAtOpen={WasReconciledAtOpen}, EditorStatus={EditorStatus}, EditorAmount={EditorAmount}, EditorDate={EditorDate}",
                EditorViewModel.WasReconciledAtOpen, EditorViewModel.Status, EditorViewModel.Amount, EditorViewModel.Date);
        }
        else
        {
            LogInfo("[EditorOpen] Opening for new transaction (no existing transaction)");
            // A new transaction is preset with the account currently filtered on, or none when all
            // accounts are listed.
            EditorViewModel.Reset(_filterAccountId);
        }

        // Callbacks are attached after loading or resetting, so they are wired before the editor
        // is shown.
        EditorViewModel.OnSave = OnEditorSaveAsync;
        EditorViewModel.OnCancel = OnEditorCancel;
        EditorViewModel.OnDelete = OnEditorDeleteAsync;

        IsEditorOpen = true;
    }

    /// <summary>
    /// Show the payee learning dialog for a transaction edit.
    /// </summary>
    private async Task ShowPayeeLearningDialogAsync(TransactionEditorViewModel editor)
    {
        try
        {
            string? predictedPayeeName = null;
            // The category text is offered as the predicted payee only when a category id is
            // actually selected as well.
            if (editor.SelectedCategoryId.HasValue && !string.IsNullOrWhiteSpace(editor.Category))
            {
                predictedPayeeName = editor.Category;
            }

            PayeeLearningDialog = new PayeeLearningDialogViewModel(_mediator);
            // A new dialog is created each time; Applied or Skipped clears the reference again.
            PayeeLearningDialog.Applied += OnPayeeLearningApplied;
            PayeeLearningDialog.Skipped += OnPayeeLearningSkipped;

            await PayeeLearningDialog.ShowAsync(
                editor.OriginalPayeeName,
                editor.Payee,
                editor.SelectedCategoryId,
                predictedPayeeName,
                editor.TransactionId,
                editor.IsBusiness ? BusinessType.Business : BusinessType.Personal);
        }
        catch (Exception ex)
        {
            LogWarning("Failed to show payee learning dialog: {Message}", ex.Message);
            // On failure the dialog is dropped so no half-shown prompt stays bound.
            PayeeLearningDialog = null!;
        }
    }

    /// <summary>
    /// Handle the result of a payee learning dialog.
    /// </summary>
    private void OnPayeeLearningApplied(object? sender, RenlaRa.Application.Payees.Commands.LearnPayeeFromTransaction.LearnPayeeResult result)
    {
        PayeeLearningDialog = null!;

        if (result.WasCreated)
        {
            LogInfo("Created new PayeeMaster from transaction edit");
        }
        else
        {
            LogInfo("Updated PayeeMaster from transaction edit");
        }

        // Other transactions changed in the database, so the cache is discarded and the list
        // reloaded; the reload is not awaited.
        if (result.UpdatedTransactionCount > 0)
        {
            ShowSuccess($"Applied to {result.UpdatedTransactionCount} similar transaction(s)");
            _dataCache.Invalidate();
            _ = LoadTransactionsAsync(false, true);
        }
    }

    /// <summary>
    /// Handle the skip from the payee learning dialog.
    /// </summary>
    private void OnPayeeLearningSkipped(object? sender, EventArgs e)
    {
        PayeeLearningDialog = null!;
        LogInfo("Payee learning skipped by user");
    }

    private void OnEditorCancel()
    {
        IsEditorOpen = false;
        EditorViewModel = null!;
    }

    /// <summary>
    /// Walks the editor's loaded category tree to find a CategoryId that matches the given path.
    /// Matches on FullPath first, then fallback to leaf Name.
    /// </summary>
    private static Guid? ResolveSplitCategoryId(TransactionEditorViewModel editor, string? categoryPath)
    {
        if (string.IsNullOrWhiteSpace(categoryPath))
            return null;

        return FindCategoryIdInTree(editor.Categories, categoryPath, matchName: false)
            ?? FindCategoryIdInTree(editor.Categories, categoryPath, matchName: true);
    }

    /// <summary>
    /// Returns the first CategoryId matched depth-first on the full path (or on the leaf name when
    /// matchName is set), or null when nothing in the tree matches.
    /// </summary>
    private static Guid? FindCategoryIdInTree(IEnumerable<CategoryItem> categories, string fullPath, bool matchName)
    {
        foreach (var cat in categories)
        {
            if (string.Equals(matchName ? cat.Name : cat.FullPath, fullPath, StringComparison.OrdinalIgnoreCase))
                return cat.CategoryId;

            if (cat.Children.Count > 0)
            {
                // Only a found id stops the walk; a miss in one subtree lets the search continue
                // with the next sibling.
                var fromChildren = FindCategoryIdInTree(cat.Children, fullPath, matchName);
                if (fromChildren.HasValue) return fromChildren;
            }
        }
        return null;
    }

    /// <summary>
    /// Handle editor delete request.
    /// </summary>
    private async void OnEditorDeleteAsync(TransactionEditorViewModel editor)
    {
        // A transaction that was never saved has no id; the editor is simply closed with no
        // prompt.
        if (editor.TransactionId == null)
        {
            // Nothing to delete for new transaction
            IsEditorOpen = false;
            EditorViewModel = null!;
            return;
        }

        // Check for reconciled transaction - allow delete with explicit confirmation if setting is on
        bool allowReconciledModification = false;
        // Uses the reconciled state captured when the editor opened, so a status change made in
        // the editor does not bypass this check.
        if (editor.WasReconciledAtOpen)
        {
            if (!IsReconciledEditingUnlocked)
            {
                ShowWarning("Cannot delete a reconciled transaction. Enable 'Unlock Reconciled Transactions' in Settings > General to allow this.");
                return;
            }

            var reconcileConfirmed = await ShowConfirmationAsync(
                "Delete Reconciled Transaction?",
                "This transaction has been reconciled. Deleting it may cause your bank reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                "Delete");
            if (!reconcileConfirmed) return;

            // Passed to the delete command only after both the setting and the extra prompt allow
            // it; the ordinary confirmation below is still asked for.
            allowReconciledModification = true;
        }

        // Confirm deletion
        var confirmed = await ShowConfirmationAsync(
            "Delete Transaction",
            "Are you sure you want to delete this transaction?\n\nThis action cannot be undone.",
            "Delete");

        if (!confirmed) return;

        try
        {
            var transactionId = editor.TransactionId.Value;

            // Capture the row being deleted (if loaded) so its amount can be subtracted from the cached total.
            var deletedRow = _dataCache.FindById(transactionId);

            await _mediator.Send(new RenlaRa.Application.Transactions.Commands.DeleteTransaction.
                DeleteTransactionCommand(transactionId, allowReconciledModification));

            _cacheInvalidationService?.InvalidateTransactions("TransactionDeleted");
            // Cleared because the deletion is shown directly from the pruned cache below, so the
            // invalidation just raised does not need to trigger a reload.
            _needsReload = false;

            // Close editor
            IsEditorOpen = false;
            EditorViewModel = null!;

            // Prune cache and adjust server-side total; then re-display without DB round-trip.
            _dataCache.RemoveTransaction(transactionId);
            // A row that was never loaded into the cache leaves the cached total untouched, so it
            // can drift from the database until the next full load.
            if (deletedRow is not null)
            {
                _dataCache.ServerTotalAmount -= deletedRow.Amount;
            }
            // Re-displays from the pruned cache; no database query is made here.
            RecomputeFromCache();

            ShowSuccess("Transaction deleted successfully");
            LogInfo("Transaction deleted: {TransactionId}", transactionId);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "delete transaction", true);
        }
    }

    #endregion

    #region Export Commands

    /// <summary>
    /// Injected by the View code-behind so the ViewModel can ask for a file path to export to.
    /// Exporting is skipped when the callback is null.
    /// </summary>
    public Func<string, string, Task<string?>>? RequestExportFilePath { get; set; }

    /// <summary>
    /// Injected by the View — shows the custom export dialog.
    /// The delegate receives the active data source and the row count,
    /// and returns the chosen configuration (or null if cancelled).
    /// </summary>
    public Func<RenlaRa.Application.Export.Interfaces.IExportDataSource, int, Task<RenlaRa.Application.Export.Models.ExportConfiguration?>>? RequestCustomExport { get; set; }

    [RelayCommand]
    private Task ExportToCsvAsync() => ExportAsync("csv");

    [RelayCommand]
    private Task ExportToPdfAsync() => ExportAsync("pdf");

    [RelayCommand]
    private Task ExportToXlsxAsync() => ExportAsync("xlsx");

    [RelayCommand]
    private async Task CustomExportAsync()
    {
        try
        {
            // Exits silently when the view supplied no callbacks or there are no visible rows.
            if (RequestCustomExport is null || RequestExportFilePath is null || Transactions.Count == 0)
                return;

            var title = HasAccountFilter ? $"Transactions — {CurrentAccountFilter}" : "Transactions — All Accounts";

            var dataSource = new RenlaRa.Desktop.Services.Export.TransactionExportDataSource(title);

            var config = await RequestCustomExport(dataSource, Transactions.Count);
            if (config is null) return;

            // Each row stores every available field by name, so grouping and writing can choose
            // columns from the configuration.
            var rows = Transactions.Select(ToExportRow).ToList();

            var grouping = new RenlaRa.Application.Export.Services.ExportGroupingService();
            var grouped = grouping.GroupRows(rows, config.GroupLevels);

            // Computed on the grouped rows, so with ResetBalancePerGroup the balance restarts at
            // each group.
            if (config.ShowRunningBalance)
                RenlaRa.Desktop.Services.Export.ExportLayoutHelper.ComputeRunningBalance(grouped, config.ResetBalancePerGroup);

            var ext = config.Format switch
            {
                RenlaRa.Application.Export.Models.ExportFormat.Pdf => "pdf",
                RenlaRa.Application.Export.Models.ExportFormat.Excel => "xlsx",
                RenlaRa.Application.Export.Models.ExportFormat.Csv => "csv",
                _ => "pdf"
            };
            var dateStr = System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var filename = $"{(HasAccountFilter ? CurrentAccountFilter : "Transactions")}-Custom-{dateStr}";
            // Characters invalid in file names, such as a slash in an account name, become
            // underscores. For example "A/B-Custom-20240101-120000" becomes
            // "A_B-Custom-20240101-120000".
            filename = string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));

            var filePath = await RequestExportFilePath(filename, ext);
            if (string.IsNullOrEmpty(filePath)) return;

            await RenlaRa.Desktop.Services.Export.TransactionExportWriter.WriteGroupedAsync(grouped, config, dataSource.AvailableFields, title, filePath);

            Logger?.LogInformation("Custom export saved to {FilePath}", filePath);
            NotificationService?.ShowSuccess($"Custom export saved to {System.IO.Path.GetFileName(filePath)}", "Export Complete");
            // Opens the file with the OS default handler; a failure here lands in the catch below
            // although the file is already written.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to create custom export");
            NotificationService?.ShowError($"Custom export failed: {ex.Message}", "Export Failed");
        }
    }

    /// <summary>
    /// Asks the view for a save path, writes the requested format to it with the export service,
    /// then opens the file with the OS default handler.
    /// </summary>
    private async Task ExportAsync(string format)
    {
        // Without a path callback, rows or an export service nothing is exported and no message is
        // shown.
        if (RequestExportFilePath is null || Transactions.Count == 0 || _exportService is null) return;

        // Include account name in filename for easier identification
        var datePart = DateTime.Now.ToString("yyyyMMdd");
        var accountPart = HasAccountFilter ? $"_{CurrentAccountFilter}" : "";
        var safeName = $"Transactions{accountPart}_{datePart}";
        safeName = string.Join("_", safeName.Split(System.IO.Path.GetInvalidFileNameChars()));
        var filePath = await RequestExportFilePath(safeName, format);
        if (string.IsNullOrEmpty(filePath)) return;

        // Path selection sits outside the try, so an exception from the view's dialog propagates
        // to the command instead of being reported as an export failure.
        try
        {
            var exportData = BuildExportData();

            await RenlaRa.Desktop.Services.Export.TransactionExportWriter.WriteStandardAsync(_exportService, exportData, format, filePath);

            Logger?.LogInformation("Exported {Count} transactions to {Format}: {Path}", exportData.Rows.Count, format.ToUpperInvariant(), filePath);
            NotificationService?.ShowSuccess($"Exported {exportData.Rows.Count} transactions to {format.ToUpperInvariant()}.", "Export Complete");

            // Open in the user's default viewer
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to export transactions to {Format}", format);
            NotificationService?.ShowError($"Could not export to {format.ToUpperInvariant()}: {ex.Message}", "Export Failed");
        }
    }

    /// <summary>
    /// Translates the displayed transactions, the date filter and the column toggles into the export model.
    /// </summary>
    private RenlaRa.Desktop.Services.Export.TransactionExportData BuildExportData()
    {
        // Build the subtitle from the active date filter.
        var subtitle = "";
        if (FilterViewModel is not null)
        {
            var (start, end) = FilterViewModel.GetDateRange();
            // The subtitle is set only when both ends of the range are known; an open-ended range
            // leaves it empty.
            if (start is not null && end is not null)
            {
                subtitle = $"{start:d} — {end:d}";
            }
        }

        // Exports only the rows in Transactions as currently displayed, not the whole result set.
        var rows = Transactions.Select(ToDesktopExportRow).ToList();

        return new RenlaRa.Desktop.Services.Export.TransactionExportData
        {
            Rows = rows,
            Title = HasAccountFilter ? $"Transactions — {CurrentAccountFilter}" : "Transactions — All Accounts",
            Subtitle = subtitle,
            ShowAccountColumn = !HasAccountFilter,        // only useful when listing multiple accounts
            ShowMemoColumn = ShowMemoColumn,
            UseDebitCreditMode = ShowDebitCreditColumns,  // mirror the on-screen toggle logic
            ShowBalanceColumn = ShowBalanceColumn,
        };
    }

    #endregion

    #region Pagination Commands

    /// <summary>
    /// Navigate to the next page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoNextPage))]
    private void GoNextPage()
    {
        // Checked again because the command may be run directly, not only through its CanExecute
        // binding.
        if (!CanGoNextPage) return;
        CurrentPage++;
        ApplyFiltersAndSorting();
    }

    /// <summary>
    /// Navigate to the previous page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoPreviousPage))]
    private void GoPreviousPage()
    {
        if (!CanGoPreviousPage) return;
        CurrentPage--;
        ApplyFiltersAndSorting();
    }

    /// <summary>
    /// Clears the account filter to show all accounts.
    /// </summary>
    [RelayCommand]
    private void ClearAccountFilter()
    {
        _filterAccountId = null;
        // The opening and prior balances are reset with the account, or running balances would
        // keep the old account's starting point.
        _filterAccountOpeningBalance = 0;
        _balanceBeforeFilterStart = 0;
        _filterAccountType = null;
        CurrentAccountFilter = "All Accounts";
        UpdateColumnHeaders();
        OnPropertyChanged(nameof(HasAccountFilter));
        CurrentPage = 1;
        ApplyFiltersAndSorting();
    }

    #endregion

    #region Filtering

    private async void OnFilterChanged()
    {
        // Skip if we're in the middle of loading data to avoid infinite recursion
        if (_isLoadingData)
            return;

        // Detect date range changes — requires DB requery (new transactions may be needed)
        var currentDateRange = FilterViewModel.SelectedDateRange;
        var currentCustomStart = FilterViewModel.CustomStartDate;
        var currentCustomEnd = FilterViewModel.CustomEndDate;

        // Date changes are checked first: they need a fresh query, and that reload also covers any
        // other filter changes made at the same time.
        if (currentDateRange != _lastDateRange || currentCustomStart != _lastCustomStartDate || currentCustomEnd != _lastCustomEndDate)
        {
            _lastDateRange = currentDateRange;
            _lastCustomStartDate = currentCustomStart;
            _lastCustomEndDate = currentCustomEnd;
            CurrentPage = 1;

            // The cache only holds rows for the old date range, so it is discarded before the
            // requery.
            _dataCache.Invalidate();

            await LoadTransactionsAsync(true, true);
            return;
        }

        // Detect account filter changes — requires DB requery to get new transactions
        var newAccountId = FilterViewModel.SelectedAccount?.Id;
        if (newAccountId != _filterAccountId)
        {
            _filterAccountId = newAccountId;

            // Invalidate category cache so dropdown shows relevant categories
            _cachedCategories.Clear();

            // Reset to page 1
            CurrentPage = 1;

            // Load opening balance for the newly selected account
            if (newAccountId.HasValue)
            {
                var accountDto = await _mediator.Send(new GetAccountByIdQuery(newAccountId.Value));
                // An account not found falls back to a zero opening balance and the "All Accounts"
                // label while still filtering by its id.
                _filterAccountOpeningBalance = accountDto?.OpeningBalance ?? 0;
                _filterAccountType = accountDto?.AccountType;
                CurrentAccountFilter = accountDto?.Name ?? "All Accounts";
                LogInfo("[OnFilterChanged] Account changed to {AccountName}, opening balance: {OpeningBalance}",
                    accountDto?.Name ?? "Unknown", _filterAccountOpeningBalance);
            }
            else
            {
                _filterAccountOpeningBalance = 0;
                _filterAccountType = null;
                CurrentAccountFilter = "All Accounts";
                LogInfo("[OnFilterChanged] Account filter cleared, opening balance reset to 0");
            }

            UpdateColumnHeaders();
            OnPropertyChanged(nameof(HasAccountFilter));

            // Fetch balance before the filter window start for correct running balance calculation
            _balanceBeforeFilterStart = 0;
            var dateRange = GetCurrentDateRange();
            if (_filterAccountId.HasValue && dateRange != null)
            {
                var previousBal = await _mediator.Send(new GetAccountBalanceBeforeDateQuery(
                    _filterAccountId.Value, dateRange.Start));
                _balanceBeforeFilterStart = previousBal;
            }

            // Account changes are applied to the rows already held, unlike date changes, which
            // reload.
            ApplyFiltersAndSorting();
            return;
        }

        // Reset page for local filter changes
        var searchText = FilterViewModel.SearchText?.Trim() ?? "";
        var payeeSearch = FilterViewModel.PayeeSearch?.Trim() ?? "";
        var categorySearch = FilterViewModel.CategorySearch?.Trim() ?? "";
        var amountSearch = FilterViewModel.AmountSearch?.Trim() ?? "";
        var pageSize = FilterViewModel.SelectedPageSize?.Size;

        // Only a real change in one of these values sends the list back to page 1; otherwise the
        // current page is kept while sorting and filtering are reapplied.
        bool filterChanged = searchText != _lastSearchText ||
                            payeeSearch != _lastPayeeSearch ||
                            categorySearch != _lastCategorySearch ||
                            amountSearch != _lastAmountSearch ||
                            pageSize != _lastPageSize ||
                            FilterViewModel.SelectedStatus?.Status != _lastStatus ||
                            FilterViewModel.TransactionType != _lastTransactionType ||
                            FilterViewModel.MinAmount != _lastMinAmount ||
                            FilterViewModel.MaxAmount != _lastMaxAmount ||
                            FilterViewModel.UncategorizedOnly != _lastUncategorizedOnly ||
                            FilterViewModel.HasAISuggestionOnly != _lastHasAISuggestionOnly ||
                            FilterViewModel.SelectedCategoryMethod?.Method != _lastCategoryMethod ||
                            FilterViewModel.HasAttachmentsOnly != _lastHasAttachmentsOnly;

        if (filterChanged)
        {
            _lastSearchText = searchText;
            _lastPayeeSearch = payeeSearch;
            _lastCategorySearch = categorySearch;
            _lastAmountSearch = amountSearch;
            _lastPageSize = pageSize;
            _lastStatus = FilterViewModel.SelectedStatus?.Status;
            _lastTransactionType = FilterViewModel.TransactionType;
            _lastMinAmount = FilterViewModel.MinAmount;
            _lastMaxAmount = FilterViewModel.MaxAmount;
            _lastUncategorizedOnly = FilterViewModel.UncategorizedOnly;
            _lastHasAISuggestionOnly = FilterViewModel.HasAISuggestionOnly;
            _lastCategoryMethod = FilterViewModel.SelectedCategoryMethod?.Method;
            _lastHasAttachmentsOnly = FilterViewModel.HasAttachmentsOnly;
            CurrentPage = 1;
        }

        ApplyFiltersAndSorting();
    }

    #endregion
}
