/*
 * Shows the payees whose transactions are spread across several categories and moves each chosen
 * payee's transactions to a single target category. LoadReportAsync builds one row per payee into
 * _allRows, and ApplyFilters copies a filtered, sorted subset into Rows, which is the collection
 * the selection, summary and apply logic work from. Fixes run through the mediator as a batch
 * recategorize command, and any returned undo snapshot is pushed onto the undo service. Every fix
 * and every undo ends by reloading the report, so the rows and the undo state are rebuilt from
 * fresh data.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Commands.BatchRecategorize;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetPayeeConsistencyReport;
using RenlaRa.Application.Categories.Queries.GetTransactionsForReassignment;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class PayeeConsistencyTabViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly BatchUndoService _undoService;

    /// <summary>
    /// Raising CanApply here means the apply command's enabled state turns off while a load or
    /// batch is in progress.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanApply))] private bool _isLoading;
    [ObservableProperty] private string _selectionSummary = string.Empty;
    [ObservableProperty] private string _reportSummary = string.Empty;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanUndo))] private bool _hasUndoEntries;
    [ObservableProperty] private string? _undoDescription;

    // ── Filter/sort ──────────────────────────────────────────────────────────
    [ObservableProperty] private string _payeeSearchText = string.Empty;
    [ObservableProperty] private string _categorySearchText = string.Empty;
    /// <summary>
    /// A value of 2 applies no filtering, because ApplyFilters only filters when the value is above
    /// 2.
    /// </summary>
    [ObservableProperty] private int _minCategoryCount = 2;
    [ObservableProperty] private int _selectedSortIndex;

    /// <summary>
    /// The order of these labels must match the indexes used in the sort switch in ApplyFilters: 0
    /// is transaction count, 1 is category count, 2 is alphabetical.
    /// </summary>
    public string[] SortOptions { get; } = ["Most Transactions", "Most Categories", "Payee A-Z"];

    /// <summary>
    /// Uses the same predicate as UpdateSelectionSummary, so a selected row with no target category
    /// is neither counted nor applied.
    /// </summary>
    public bool CanApply => !IsLoading && Rows.Any(r => r.IsSelected && r.FixToCategory != null);
    public bool CanUndo => HasUndoEntries;

    /// <summary>
    /// Stored by reference and copied into each row when a report loads, so options must be set
    /// before loading for new rows to get them.
    /// </summary>
    private List<CategoryOptionItem> _categoryOptions = [];
    /// <summary>
    /// Holds every row from the last load; Rows is rebuilt from it on each filter change, so
    /// selection and target choices survive filtering.
    /// </summary>
    private List<PayeeConsistencyRowViewModel> _allRows = [];

    public ObservableCollection<PayeeConsistencyRowViewModel> Rows { get; } = [];

    public PayeeConsistencyTabViewModel(IMediator mediator, BatchUndoService undoService)
    {
        _mediator = mediator;
        _undoService = undoService;
    }

    /// <summary>
    /// Leaves both services null; each async command checks _mediator for null and returns at once
    /// in that case.
    /// </summary>
    public PayeeConsistencyTabViewModel()
    {
        _mediator = null!;
        _undoService = null!;
    }

    public void SetCategoryOptions(List<CategoryOptionItem> options)
    {
        // Only rows currently in Rows are refilled below; rows in _allRows hidden by a filter keep
        // the lists they were given at load time.
        _categoryOptions = options;

        // Re-populate any already-loaded rows with new category options
        foreach (var row in Rows)
        {
            row.AvailableCategories.Clear();
            row.CategoryLookupItems.Clear();
            foreach (var option in options)
            {
                row.AvailableCategories.Add(option);
                row.CategoryLookupItems.Add(new CategoryLookupItemWrapper(
                    option.Id, option.Name, ""));
            }
        }
    }

    [RelayCommand]
    public async Task LoadReportAsync()
    {
        if (_mediator is null) return;

        IsLoading = true;
        try
        {
            // The reload discards every previous row object and builds new ones, so selections and
            // target choices made before a fix are not carried over.
            var report = await _mediator.Send(new GetPayeeConsistencyReportQuery(3));

            _allRows.Clear();
            Rows.Clear();

            foreach (var payee in report.InconsistentPayees)
            {
                var row = new PayeeConsistencyRowViewModel
                {
                    NormalizedPayee = payee.NormalizedPayee,
                    DisplayPayee = payee.DisplayPayee,
                    TotalTransactionCount = payee.TotalTransactionCount,
                    Categories = payee.Categories,
                    IsSelected = true // Default all selected
                };

                // Wire up single-fix callback
                row.ApplyFixCallback = ApplySingleFixAsync;

                // Populate available categories on the row
                foreach (var option in _categoryOptions)
                {
                    row.AvailableCategories.Add(option);
                    row.CategoryLookupItems.Add(new CategoryLookupItemWrapper(
                        option.Id, option.Name, ""));
                }

                // Auto-select the most common category as fix target
                var mostCommon = payee.Categories.FirstOrDefault(c => c.IsMostCommon);
                if (mostCommon != null)
                    row.FixToCategoryId = mostCommon.CategoryId;

                // Subscribe to property changes on the row to keep the summary and CanApply current
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(PayeeConsistencyRowViewModel.IsSelected)
                        or nameof(PayeeConsistencyRowViewModel.FixToCategoryId)
                        or nameof(PayeeConsistencyRowViewModel.FixToCategory))
                    {
                        UpdateSelectionSummary();
                        OnPropertyChanged(nameof(CanApply));
                    }
                };

                _allRows.Add(row);
            }

            // Filters run before the summary and undo state are set, so Rows holds the visible
            // subset when UpdateSelectionSummary counts it.
            ApplyFilters();

            ReportSummary = report.InconsistentPayeeCount == 0
                ? "All payees have consistent categorization."
                : $"Found {report.InconsistentPayeeCount} payees with mixed categories " +
                  $"({report.AffectedTransactionCount} transactions affected).";

            UpdateSelectionSummary();
            // The undo state is only read from the service here, which is why every fix and undo
            // path ends by reloading the report.
            RefreshUndoState();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load payee consistency report", showNotification: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Applies the fix for a single row immediately.
    /// </summary>
    public async Task ApplySingleFixAsync(PayeeConsistencyRowViewModel row)
    {
        // A row without a target category is ignored without any message.
        if (_mediator is null || row.FixToCategory == null) return;

        row.IsApplying = true;
        try
        {
            // Get all transactions for this payee
            var transactionsResult = await _mediator.Send(new GetTransactionsForReassignmentQuery(
                FromCategoryId: null,
                PayeeSearch: null,
                AccountId: null,
                StartDate: null,
                EndDate: null,
                Limit: int.MaxValue,
                NormalizedPayeeName: row.NormalizedPayee));

            // Transactions already in the target category are left out. For example, with 10
            // transactions of which 7 are already in the target, only 3 items are sent.
            var recategorizations = transactionsResult.Transactions
                .Where(txn => txn.CurrentCategoryId != row.FixToCategory.Id)
                .Select(txn => new RecategorizationItem
                {
                    TransactionId = txn.Id,
                    NewCategoryId = row.FixToCategory.Id
                })
                .ToList();

            // Returning here still runs the finally block, so IsApplying is cleared on the row.
            if (recategorizations.Count == 0)
            {
                ShowInfo($"All \"{row.DisplayPayee}\" transactions already at target category.");
                return;
            }

            var result = await _mediator.Send(new BatchRecategorizeCommand(recategorizations));

            // An undo entry is pushed only when the command reports something to restore, and the
            // snapshot is copied into a new dictionary rather than shared with the result.
            if (result.UndoSnapshot.Count > 0)
            {
                _undoService.Push(new BatchUndoEntry
                {
                    Description = $"Fixed \"{row.DisplayPayee}\", {result.SuccessCount} transactions",
                    TransactionCount = result.SuccessCount,
                    Snapshot = new Dictionary<Guid, Guid>(result.UndoSnapshot)
                });
            }

            ShowSuccess(
                $"Recategorized {result.SuccessCount} \"{row.DisplayPayee}\" transactions." +
                (result.SkippedCount > 0 ? $" ({result.SkippedCount} skipped)" : ""));

            // Refresh the report to remove this payee from the list
            await LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, $"apply fix for \"{row.DisplayPayee}\"", showNotification: true);
        }
        finally
        {
            row.IsApplying = false;
        }
    }

    [RelayCommand]
    public async Task ApplyFixesAsync()
    {
        if (_mediator is null) return;

        // Only visible rows are considered, so a selected row hidden by the current filter is not
        // applied.
        var selectedRows = Rows
            .Where(r => r.IsSelected && r.FixToCategory != null)
            .ToList();

        if (selectedRows.Count == 0) return;

        // Confirm large batch
        var totalTxCount = selectedRows.Sum(r => r.AffectedTransactionCount);
        // Worked example: three payees with 40 affected transactions each give 120, which is above
        // 100 and asks for confirmation; two such payees give 80 and apply at once.
        if (totalTxCount > 100)
        {
            var confirmed = await ShowConfirmationAsync(
                "Large Batch Recategorization",
                $"This will recategorize {totalTxCount} transactions across {selectedRows.Count} payees. Continue?",
                "Apply");
            if (!confirmed) return;
        }

        IsLoading = true;
        try
        {
            // Capture a snapshot of the payees and target categories to process.
            var rowData = selectedRows
                .Select(r => new
                {
                    r.NormalizedPayee,
                    TargetCategoryId = r.FixToCategory!.Id
                })
                .ToList();

            // Collect and apply the recategorizations on a background task
            var result = await Task.Run(async () =>
            {
                var recategorizations = new List<RecategorizationItem>();

                // Fetch all transactions for all selected payees
                foreach (var row in rowData)
                {
                    var transactionsResult = await _mediator.Send(new GetTransactionsForReassignmentQuery(
                        FromCategoryId: null,
                        PayeeSearch: null,
                        AccountId: null,
                        StartDate: null,
                        EndDate: null,
                        Limit: int.MaxValue,
                        NormalizedPayeeName: row.NormalizedPayee));

                    foreach (var txn in transactionsResult.Transactions)
                    {
                        // Only include if not already at target category
                        if (txn.CurrentCategoryId != row.TargetCategoryId)
                        {
                            recategorizations.Add(new RecategorizationItem
                            {
                                TransactionId = txn.Id,
                                NewCategoryId = row.TargetCategoryId
                            });
                        }
                    }
                }

                // A null result marks the case where every transaction already sits in its target
                // category, and in that case no command is sent.
                if (recategorizations.Count == 0)
                {
                    return (Items: recategorizations, Result: (BatchRecategorizeResultDto?)null);
                }

                var batchResult = await _mediator.Send(new BatchRecategorizeCommand(recategorizations));
                return (Items: recategorizations, Result: (BatchRecategorizeResultDto?)batchResult);
            });

            if (result.Result is null)
            {
                ShowInfo("No transactions need recategorization.");
                return;
            }

            // The same snapshot rule as the single fix applies: one undo entry covers the whole
            // batch across all selected payees.
            if (result.Result.UndoSnapshot.Count > 0)
            {
                _undoService.Push(new BatchUndoEntry
                {
                    Description = $"Fixed {selectedRows.Count} payee(s), {result.Result.SuccessCount} transactions",
                    TransactionCount = result.Result.SuccessCount,
                    Snapshot = new Dictionary<Guid, Guid>(result.Result.UndoSnapshot)
                });
            }

            ShowSuccess(
                $"Recategorized {result.Result.SuccessCount} transactions." +
                (result.Result.SkippedCount > 0 ? $" ({result.Result.SkippedCount} skipped)" : ""));

            // Reloading also refreshes HasUndoEntries and UndoDescription from the service.
            await LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "apply payee consistency fixes", showNotification: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    public async Task UndoLastAsync()
    {
        if (_mediator is null || !_undoService.CanUndo) return;

        // The entry is removed before the command runs, and nothing here pushes it back if the
        // command throws.
        var lastEntry = _undoService.Pop();
        if (lastEntry == null) return;

        IsLoading = true;
        try
        {
            // Each snapshot pair maps a transaction id to the category it should return to, so the
            // restore reuses the same batch command as the fixes.
            var recategorizations = lastEntry.Snapshot
                .Select(kv => new RecategorizationItem
                {
                    TransactionId = kv.Key,
                    NewCategoryId = kv.Value
                })
                .ToList();

            // An empty snapshot still reloads the report, so the undo state reflects the entry
            // having been popped.
            if (recategorizations.Count > 0)
            {
                var result = await _mediator.Send(new BatchRecategorizeCommand(recategorizations));
                ShowSuccess($"Undone: restored {result.SuccessCount} transactions.");
            }
            else
            {
                ShowInfo("Nothing to undo.");
            }

            await LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "undo batch recategorization", showNotification: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Each setter fires its change hook and reruns ApplyFilters, but only for values that
        // actually change, so this can rebuild Rows up to four times.
        PayeeSearchText = string.Empty;
        CategorySearchText = string.Empty;
        MinCategoryCount = 2;
        SelectedSortIndex = 0;
    }

    private void ApplyFilters()
    {
        IEnumerable<PayeeConsistencyRowViewModel> filtered = _allRows;

        // Min category count
        if (MinCategoryCount > 2)
            filtered = filtered.Where(r => r.Categories.Count >= MinCategoryCount);

        // Payee search
        if (!string.IsNullOrWhiteSpace(PayeeSearchText))
        {
            // The text is trimmed and matched case-insensitively against both the display and the
            // normalized payee name, and either one matching keeps the row.
            var search = PayeeSearchText.Trim();
            filtered = filtered.Where(r =>
                r.DisplayPayee.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                r.NormalizedPayee.Contains(search, StringComparison.OrdinalIgnoreCase));
        }

        // Category search
        if (!string.IsNullOrWhiteSpace(CategorySearchText))
        {
            var search = CategorySearchText.Trim();
            // A row matches if any one of its categories contains the text, not only the most
            // common or target category.
            filtered = filtered.Where(r =>
                r.Categories.Any(c => c.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)));
        }

        // Sort
        filtered = SelectedSortIndex switch
        {
            0 => filtered.OrderByDescending(r => r.TotalTransactionCount),
            1 => filtered.OrderByDescending(r => r.CategoryCount).ThenByDescending(r => r.TotalTransactionCount),
            2 => filtered.OrderBy(r => r.DisplayPayee, StringComparer.OrdinalIgnoreCase),
            _ => filtered.OrderByDescending(r => r.TotalTransactionCount)
        };

        // Rows is cleared and refilled with the same row instances from _allRows, so no row state
        // is lost and row subscriptions stay in place.
        Rows.Clear();
        foreach (var row in filtered)
        {
            Rows.Add(row);
        }

        UpdateSelectionSummary();
        OnPropertyChanged(nameof(CanApply));
    }

    // Observable property for filter changes — re-apply filters
    partial void OnPayeeSearchTextChanged(string value) => ApplyFilters();
    partial void OnCategorySearchTextChanged(string value) => ApplyFilters();
    partial void OnMinCategoryCountChanged(int value) => ApplyFilters();
    partial void OnSelectedSortIndexChanged(int value) => ApplyFilters();

    [RelayCommand]
    private void SelectAll()
    {
        // Only visible rows change; each change also fires the row handler, and the explicit
        // refresh below covers the case where Rows is empty.
        foreach (var row in Rows)
            row.IsSelected = true;
        UpdateSelectionSummary();
        OnPropertyChanged(nameof(CanApply));
    }

    [RelayCommand]
    private void SelectNone()
    {
        // Like SelectAll, this leaves rows hidden by the current filter untouched.
        foreach (var row in Rows)
            row.IsSelected = false;
        UpdateSelectionSummary();
        OnPropertyChanged(nameof(CanApply));
    }

    private void UpdateSelectionSummary()
    {
        // Worked example: two selected rows with targets affecting 5 and 12 transactions give "2
        // payee(s) selected (17 transactions)".
        var selected = Rows.Where(r => r.IsSelected && r.FixToCategory != null).ToList();
        var totalTx = selected.Sum(r => r.AffectedTransactionCount);
        SelectionSummary = selected.Count == 0
            ? "No payees selected"
            : $"{selected.Count} payee(s) selected ({totalTx} transactions)";
    }

    private void RefreshUndoState()
    {
        // These values are read only from the undo service, so they change only when this method
        // runs.
        HasUndoEntries = _undoService.CanUndo;
        UndoDescription = _undoService.PeekLast()?.Description;
    }
}
