/*
 * Scans for duplicate payee groups through a mediator query, wraps each group in a row view model,
 * and lets the user filter, sort, select and merge those groups. _allRows holds every scanned row,
 * while Rows holds the filtered and sorted subset the view shows. ApplyFilters rebuilds Rows from
 * _allRows whenever the search text, minimum confidence or sort index changes. Merges send one
 * MergePayeesCommand per row, either for a single row through the callback that row holds or in
 * bulk over the selected visible rows. After a successful merge the report is rescanned.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Payees.Commands.MergePayees;
using RenlaRa.Application.Payees.Queries.ScanDuplicatePayees;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeeMergeTabViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Holds the full scan result, and filtering always starts from it, so a row hidden by a filter
    /// keeps its IsSelected state and reappears when the filter is relaxed.
    /// </summary>
    private List<PayeeMergeRowViewModel> _allRows = new();

    public ObservableCollection<PayeeMergeRowViewModel> Rows { get; } = new();

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _selectionSummary = string.Empty;
    [ObservableProperty] private string _reportSummary = string.Empty;
    [ObservableProperty] private string _searchText = string.Empty;
    /// <summary>
    /// A value of 0 turns the confidence filter off in ApplyFilters, and ClearFilters restores the
    /// default of 50.
    /// </summary>
    [ObservableProperty] private int _minConfidence = 50;
    [ObservableProperty] private int _selectedSortIndex;

    /// <summary>
    /// The positions of these options match the cases in ApplyFilters: 1 sorts by confidence, 2
    /// sorts by name, and any other index sorts by transaction count.
    /// </summary>
    public string[] SortOptions { get; } = ["Most Transactions", "Highest Confidence", "A-Z"];

    public PayeeMergeTabViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// With this constructor the mediator is null, so the load and merge methods return at their
    /// null guards and do nothing.
    /// </summary>
    public PayeeMergeTabViewModel()
    {
        _mediator = null!;
    }

    partial void OnSearchTextChanged(string value) => ApplyFilters();

    partial void OnMinConfidenceChanged(int value) => ApplyFilters();

    partial void OnSelectedSortIndexChanged(int value) => ApplyFilters();

    [RelayCommand]
    public async Task LoadReportAsync()
    {
        if (_mediator is null) return;

        IsLoading = true;
        try
        {
            var groups = await _mediator.Send(new ScanDuplicatePayeesQuery());

            _allRows.Clear();
            Rows.Clear();

            foreach (var group in groups)
            {
                // Each new row starts selected, so a bulk merge straight after a scan covers every
                // visible group, and it routes its own merge back to ApplySingleMergeAsync.
                var row = new PayeeMergeRowViewModel
                {
                    GroupIndex = group.GroupIndex,
                    Confidence = group.Confidence,
                    MatchAlgorithm = group.MatchAlgorithm,
                    Items = group.Items,
                    IsSelected = true,
                    ApplyMergeCallback = ApplySingleMergeAsync,
                };

                // Set default winner to first item
                var firstItem = group.Items.FirstOrDefault();
                if (firstItem is not null)
                {
                    row.SelectedWinnerId = firstItem.Id;
                    row.CanonicalName = firstItem.Name;
                }

                // Keeps the selection summary current when a single row's checkbox is toggled
                // rather than through SelectAll or SelectNone.
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(row.IsSelected))
                        UpdateSelectionSummary();
                };

                _allRows.Add(row);
            }

            // The report totals come from _allRows rather than Rows, so they ignore filters. For
            // example, three groups of 2, 2 and 3 payees report "3 duplicate groups (7 payees,
            // …)".
            ApplyFilters();
            ReportSummary = _allRows.Count == 0
                ? "No duplicate payees found. All payees appear to be unique."
                : $"Found {_allRows.Count} duplicate groups ({_allRows.Sum(r => r.Items.Count)} payees, {_allRows.Sum(r => r.TotalTransactionCount)} transactions).";

            UpdateSelectionSummary();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "scan for duplicate payees", true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    public async Task ApplySingleMergeAsync(PayeeMergeRowViewModel row)
    {
        if (_mediator is null) return;

        // Marks only this row as busy, while IsLoading stays untouched unless the reload below
        // runs.
        row.IsApplying = true;
        try
        {
            var result = await _mediator.Send(new MergePayeesCommand(
                row.SelectedWinnerId,
                row.LoserIds,
                row.CanonicalName));

            // The report is rescanned only on success. A failed result keeps the current rows and
            // shows its message, or "Merge failed." when the message is null.
            if (result.Success)
            {
                ShowSuccess($"Merged {result.PayeesHidden} payees, {result.TransactionsReassigned} transactions reassigned.");
                // Reload to refresh the report
                await LoadReportAsync();
            }
            else
            {
                ShowWarning(result.Message ?? "Merge failed.");
            }
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "merge payee group", true);
        }
        finally
        {
            row.IsApplying = false;
        }
    }

    [RelayCommand]
    public async Task ApplyAllMergesAsync()
    {
        if (_mediator is null) return;

        // Only rows in Rows are considered, so a selected row that the current filters hide is not
        // merged.
        var selectedRows = Rows.Where(r => r.IsSelected).ToList();
        if (selectedRows.Count == 0) return;

        var totalTx = selectedRows.Sum(r => r.TotalTransactionCount);
        // The confirmation appears only above 100 transactions. Three groups of 40 give 120 and
        // prompt the user, while a total of exactly 100 does not.
        if (totalTx > 100)
        {
            var confirmed = await ShowConfirmationAsync(
                "Large Batch Merge",
                $"This will merge {selectedRows.Count} groups affecting {totalTx} transactions. Continue?",
                "Merge All");
            if (!confirmed) return;
        }

        IsLoading = true;
        try
        {
            var totalReassigned = 0;
            var totalHidden = 0;

            foreach (var row in selectedRows)
            {
                var result = await _mediator.Send(new MergePayeesCommand(
                    row.SelectedWinnerId,
                    row.LoserIds,
                    row.CanonicalName));

                // A failed result only leaves its counts out of the totals, and the loop goes on.
                // An exception instead stops the remaining merges and skips the rescan.
                if (result.Success)
                {
                    totalReassigned += result.TransactionsReassigned;
                    totalHidden += result.PayeesHidden;
                }
            }

            ShowSuccess($"Merged {totalHidden} payees, {totalReassigned} transactions reassigned.");
            await LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "apply bulk merge", true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Each assignment that changes a value fires its change hook, so ApplyFilters can run up
        // to three times here.
        SearchText = string.Empty;
        MinConfidence = 50;
        SelectedSortIndex = 0;
    }

    private void ApplyFilters()
    {
        var filtered = _allRows.AsEnumerable();

        if (MinConfidence > 0)
            filtered = filtered.Where(r => r.Confidence >= MinConfidence);

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Matching trims the search text, ignores case, and keeps a group if any of its
            // payees' names or normalized names contains the text.
            var search = SearchText.Trim();
            filtered = filtered.Where(r =>
                r.Items.Any(i => i.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                 i.NormalizedName.Contains(search, StringComparison.OrdinalIgnoreCase)));
        }

        // Sorting
        filtered = SelectedSortIndex switch
        {
            1 => filtered.OrderByDescending(r => r.Confidence)
                        .ThenByDescending(r => r.TotalTransactionCount),
            2 => filtered.OrderBy(r => r.Items.FirstOrDefault()?.Name ?? "", StringComparer.OrdinalIgnoreCase),
            _ => filtered.OrderByDescending(r => r.TotalTransactionCount), // Default: most transactions
        };

        // The filter and sort query is deferred and is only evaluated as Rows is refilled here.
        Rows.Clear();
        foreach (var row in filtered)
            Rows.Add(row);
        UpdateSelectionSummary();
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Affects only visible rows, so groups hidden by filters keep their current selection.
        foreach (var row in Rows)
            row.IsSelected = true;
        UpdateSelectionSummary();
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var row in Rows)
            row.IsSelected = false;
        UpdateSelectionSummary();
    }

    private void UpdateSelectionSummary()
    {
        // Counts only visible rows, matching what ApplyAllMergesAsync would merge.
        var selected = Rows.Where(r => r.IsSelected).ToList();
        var txCount = selected.Sum(r => r.TotalTransactionCount);
        SelectionSummary = selected.Count == 0
            ? "No groups selected"
            : $"{selected.Count} group(s) selected ({txCount} transactions)";
    }
}
