/*
 * Finds transactions by source category, payee text and date range, lets the user tick rows, and
 * moves the ticked rows to one target category through a MediatR command. SearchAsync builds the
 * query and rebuilds the row collection, hooking each row's selection change back into the summary
 * text and CanApply. ApplyAsync sends the batch, pushes the returned snapshot onto the
 * BatchUndoService and then re-runs the search. UndoLastAsync pops the newest entry and sends a
 * reverse batch. Initialize should run after construction so the undo state reflects entries the
 * service already holds.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Commands.BatchRecategorize;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetTransactionsForReassignment;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class BatchReassignTabViewModel : ViewModelBase
{
    /// <summary>
    /// Null only after the parameterless constructor; each command returns early when it is null.
    /// </summary>
    private readonly IMediator? _mediator;
    private readonly BatchUndoService? _undoService;

    [ObservableProperty]
    private Guid? _fromCategoryId;

    [ObservableProperty]
    private string _payeeSearch = string.Empty;

    [ObservableProperty]
    private DateTime? _startDate;

    [ObservableProperty]
    private DateTime? _endDate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApply))]
    private Guid? _toCategoryId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApply))]
    private bool _isLoading;

    [ObservableProperty]
    private string _selectionSummary = string.Empty;

    [ObservableProperty]
    private string _searchSummary = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanUndo))]
    private bool _hasUndoEntries;

    [ObservableProperty]
    private string? _undoDescription;

    /// <summary>
    /// Filters and FromCategoryId play no part here. Row ticks raise no event on this class, so the
    /// row handlers, SelectAll and SelectNone raise CanApply by hand.
    /// </summary>
    public bool CanApply => !IsLoading && ToCategoryId.HasValue &&
        Transactions.Any(t => t.IsSelected);

    public bool CanUndo => HasUndoEntries;

    public ObservableCollection<TransactionForReassignmentRowViewModel> Transactions { get; } = [];

    public ObservableCollection<CategoryOptionItem> CategoryOptions { get; } = [];

    public ObservableCollection<CategoryLookupItemWrapper> FromCategoryLookupItems { get; } = [];

    public ObservableCollection<CategoryLookupItemWrapper> ToCategoryLookupItems { get; } = [];

    public BatchReassignTabViewModel(IMediator mediator, BatchUndoService undoService)
    {
        _mediator = mediator;
        _undoService = undoService;
    }

    /// <summary>
    /// Both services stay null here, so SearchAsync, ApplyAsync and UndoLastAsync return without
    /// doing anything.
    /// </summary>
    public BatchReassignTabViewModel()
    {
        _mediator = null;
        _undoService = null;
    }

    /// <summary>
    /// Both the option list and the target lookup are rebuilt from the same input, in the same
    /// order, each wrapper getting null as its third argument.
    /// </summary>
    public void SetCategoryOptions(List<CategoryOptionItem> options)
    {
        CategoryOptions.Clear();
        ToCategoryLookupItems.Clear();
        foreach (var option in options)
        {
            CategoryOptions.Add(option);
            ToCategoryLookupItems.Add(new CategoryLookupItemWrapper(option.Id, option.Name, null));
        }
    }

    /// <summary>
    /// The source lookup is filled separately from the in-use list, so the source picker can offer
    /// fewer categories than the target picker.
    /// </summary>
    public void SetInUseCategoryOptions(List<CategoryOptionItem> inUseOptions)
    {
        FromCategoryLookupItems.Clear();
        foreach (var option in inUseOptions)
        {
            FromCategoryLookupItems.Add(new CategoryLookupItemWrapper(option.Id, option.Name, null));
        }
    }

    public void Initialize()
    {
        RefreshUndoState();
    }

    [RelayCommand]
    public async Task SearchAsync()
    {
        if (_mediator is null)
            return;

        IsLoading = true;
        try
        {
            // Blank or whitespace payee text becomes null and other text is trimmed. The picker
            // values are cut to DateOnly, so a start of 14:30 on some day becomes just that day.
            var query = new GetTransactionsForReassignmentQuery(
                FromCategoryId,
                PayeeSearch: string.IsNullOrWhiteSpace(PayeeSearch) ? null : PayeeSearch.Trim(),
                StartDate: StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : null,
                EndDate: EndDate.HasValue ? DateOnly.FromDateTime(EndDate.Value) : null);

            var result = await _mediator.Send(query);

            // Old rows and their ticks are dropped; every search starts with nothing selected.
            Transactions.Clear();
            foreach (var t in result.Transactions)
            {
                var row = new TransactionForReassignmentRowViewModel
                {
                    Id = t.Id,
                    Date = t.Date,
                    PayeeDisplayName = t.PayeeDisplayName,
                    Amount = t.Amount,
                    CurrentCategoryName = t.CurrentCategoryName
                };
                // Each row gets its own handler. Only IsSelected changes refresh the summary and
                // CanApply.
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(TransactionForReassignmentRowViewModel.IsSelected))
                    {
                        UpdateSelectionSummary();
                        OnPropertyChanged(nameof(CanApply));
                    }
                };
                Transactions.Add(row);
            }

            // For example, 50 rows returned out of 230 matches reads "Showing 50 of 230 matching
            // transactions."
            SearchSummary = result.TotalMatchingCount == 0
                ? "No transactions match the filters."
                : $"Showing {result.Transactions.Count} of {result.TotalMatchingCount} matching transactions.";
            UpdateSelectionSummary();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "search transactions", showNotification: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    public async Task ApplyAsync()
    {
        if (_mediator is null || !ToCategoryId.HasValue)
            return;

        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0)
            return;

        // The name feeds the confirmation, the undo description and the success text. It falls
        // back to "selected category" when the target Id is not in CategoryOptions.
        var toCat = CategoryOptions.FirstOrDefault(c => c.Id == ToCategoryId.Value);
        var toCatName = toCat?.Name ?? "selected category";

        // Only batches above 100 ask for confirmation; exactly 100 goes through without asking.
        if (selected.Count > 100)
        {
            var confirmed = await ShowConfirmationAsync(
                "Large Batch Recategorization",
                $"This will recategorize {selected.Count} transactions to \"{toCatName}\". Continue?",
                confirmText: "Apply");
            if (!confirmed)
                return;
        }

        IsLoading = true;
        try
        {
            // Every selected row gets the same target Id.
            var batch = selected.Select(t => new RecategorizationItem
            {
                TransactionId = t.Id,
                NewCategoryId = ToCategoryId.Value
            }).ToList();

            var result = await _mediator.Send(new BatchRecategorizeCommand(batch));

            // Push undo entry before showing toast.
            if (result.UndoSnapshot.Count > 0)
            {
                // An entry is pushed only when the snapshot is non-empty. Copying it into a new
                // dictionary keeps the entry from sharing the result's instance.
                _undoService!.Push(new BatchUndoEntry
                {
                    Description = $"Reassigned {result.SuccessCount} transactions to {toCatName}",
                    TransactionCount = result.SuccessCount,
                    Snapshot = new Dictionary<Guid, Guid>(result.UndoSnapshot)
                });
                RefreshUndoState();
            }

            ShowSuccess(
                $"Recategorized {result.SuccessCount} transactions.{(result.SkippedCount > 0 ? $" ({result.SkippedCount} skipped)" : "")}");

            // The search is re-run so moved rows show their new category and the selection resets.
            await SearchAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "apply batch recategorization", showNotification: true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    public async Task UndoLastAsync()
    {
        if (_mediator is null || !_undoService!.CanUndo)
            return;

        // The entry leaves the stack before the reverse batch is sent.
        var entry = _undoService.Pop();
        if (entry is null)
            return;

        IsLoading = true;
        try
        {
            // The snapshot maps each transaction Id to its pre-operation category Id.
            // If a category Id is empty in the snapshot, the transaction was uncategorized
            // and cannot be reverted via the batch command — skip it and report.
            var toUndo = entry.Snapshot
                .Where(kv => kv.Value != Guid.Empty)
                .Select(kv => new RecategorizationItem
                {
                    TransactionId = kv.Key,
                    NewCategoryId = kv.Value
                })
                .ToList();

            // For example, a snapshot of 10 entries with 3 empty category Ids gives 7 items to
            // restore and 3 skipped.
            var skippedUncategorized = entry.Snapshot.Count - toUndo.Count;

            if (toUndo.Count > 0)
            {
                var result = await _mediator.Send(new BatchRecategorizeCommand(toUndo));
                ShowSuccess(
                    $"Undone: restored {result.SuccessCount} transactions.{(skippedUncategorized > 0 ? $" ({skippedUncategorized} previously uncategorized skipped)" : "")}");
            }
            else
            {
                ShowInfo("Nothing to undo (all transactions were previously uncategorized).");
            }

            // Refresh the search results.
            if (Transactions.Count > 0)
            {
                // The search is re-run only when rows are showing, so an empty result list stays
                // empty after an undo.
                await SearchAsync();
            }

            RefreshUndoState();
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
    private void SelectAll()
    {
        // Setting each row fires its own handler. The two calls after the loop run once more and
        // also cover an empty list.
        foreach (var t in Transactions)
            t.IsSelected = true;
        UpdateSelectionSummary();
        OnPropertyChanged(nameof(CanApply));
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var t in Transactions)
            t.IsSelected = false;
        UpdateSelectionSummary();
        OnPropertyChanged(nameof(CanApply));
    }

    private void UpdateSelectionSummary()
    {
        var count = Transactions.Count(t => t.IsSelected);
        // This is empty when there are no rows; otherwise it reads, for example, "3 of 12
        // selected".
        SelectionSummary = Transactions.Count == 0
            ? string.Empty
            : $"{count} of {Transactions.Count} selected";
    }

    private void RefreshUndoState()
    {
        // HasUndoEntries drives CanUndo. UndoDescription becomes null when the service has no last
        // entry.
        HasUndoEntries = _undoService!.CanUndo;
        var lastEntry = _undoService.PeekLast();
        UndoDescription = lastEntry?.Description;
    }
}
