/*
 * Backs the scheduled-transactions page by sending MediatR queries and commands and turning their
 * results into a filtered, sorted list of item view models. Each load replaces a private list of
 * every schedule; the active, paused and overdue counts come from that full list, while the
 * filter, search text and sort are applied again to it whenever any of them changes. Row actions
 * reach back here through callbacks wired into each item, and every successful change broadcasts a
 * cache invalidation and then reloads. A cache-invalidation event only raises a flag, which the
 * next navigation or cache restore consumes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Scheduling.Queries.GetScheduledTransactions;
using RenlaRa.Application.Scheduling.Commands.DeleteScheduledTransaction;
using RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions;
using RenlaRa.Application.Scheduling.Commands.PauseScheduledTransaction;
using RenlaRa.Application.Scheduling.Commands.ResumeScheduledTransaction;
using RenlaRa.Application.Scheduling.Commands.SkipScheduledTransaction;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Scheduled;

/// <summary>
/// View model for the Scheduled Transactions management page.
/// </summary>
public partial class ScheduledTransactionsViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when it is null there is no event subscription, so _needsReload never becomes true
    /// and the invalidation calls after each change are skipped.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set by OnCacheInvalidated and reset by OnNavigatedTo or OnRestoredFromCache, whichever runs
    /// first.
    /// </summary>
    private bool _needsReload;

    /// <summary>
    /// Gets whether there are any schedules loaded.
    /// </summary>
    public bool HasSchedules => Schedules.Count > 0;

    /// <summary>
    /// Gets whether the empty state should be shown.
    /// </summary>
    public bool ShowEmptyState => !HasSchedules && !IsLoading;

    /// <summary>
    /// The item whose details are shown; ApplyFilterAndSort moves it to the new item with the same
    /// Id after each reload.
    /// </summary>
    [ObservableProperty]
    private ScheduledTransactionItemViewModel? _selectedSchedule;

    [ObservableProperty]
    private ScheduledTransactionFilter _filter = ScheduledTransactionFilter.All;

    [ObservableProperty]
    private ScheduledTransactionSort _sort = ScheduledTransactionSort.NextDueDate;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isDialogOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    /// <summary>
    /// Target shared by the edit and delete flows; CloseDialog and CancelDelete both reset it to
    /// null.
    /// </summary>
    [ObservableProperty]
    private ScheduledTransactionItemViewModel? _scheduleBeingModified;

    [ObservableProperty]
    private ScheduledTransactionDialogViewModel? _dialogViewModel;

    [ObservableProperty]
    private bool _isDetailPanelVisible;

    /// <summary>
    /// These three counts come from the unfiltered list, so they stay the same when the filter or
    /// search changes.
    /// </summary>
    [ObservableProperty]
    private int _activeCount;

    [ObservableProperty]
    private int _pausedCount;

    [ObservableProperty]
    private int _overdueCount;

    /// <summary>
    /// Sort options for the dropdown.
    /// </summary>
    public static IReadOnlyList<string> SortOptions { get; } = new[]
    {
        "Next Due",
        "Payee",
        "Amount"
    };

    /// <summary>
    /// Collection of scheduled transaction items.
    /// </summary>
    public ObservableCollection<ScheduledTransactionItemViewModel> Schedules { get; } = new();

    /// <summary>
    /// Creates a new instance of <see cref="ScheduledTransactionsViewModel"/>.
    /// </summary>
    public ScheduledTransactionsViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;

        // The subscription is made only when a service is supplied.
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Other cache types are ignored; for example, an event with CacheType.Transactions sets
        // the flag, but any other single type leaves it unchanged.
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Transactions)
        {
            _needsReload = true;
        }
    }

    /// <inheritdoc />
    public void OnNavigatedTo(object? parameter)
    {
        // The flag only decides whether the Transactions dirty mark is cleared, because the list
        // is reloaded on every navigation either way.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
        }

        // The load is started without being awaited, so navigation returns before any data
        // arrives.
        LoadSchedulesAsync();
    }

    /// <inheritdoc />
    public void OnNavigatedFrom()
    {
    }

    #region ICacheableViewModel Implementation

    /// <inheritdoc />
    public bool ShouldCache => IsDialogOpen || IsDeleteDialogOpen;

    /// <inheritdoc />
    public void OnRestoredFromCache()
    {
        // A restore reloads only when an invalidation arrived while the page was cached; otherwise
        // the old list is kept.
        if (_needsReload)
        {
            _needsReload = false;
            LoadSchedulesAsync();
        }

        // Raised again so a view that has just been reattached reads the current dialog state.
        OnPropertyChanged(nameof(DialogViewModel));
        OnPropertyChanged(nameof(IsDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
    }

    #endregion

    #region Loading & Filtering

    [RelayCommand]
    private async Task LoadSchedulesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetScheduledTransactionsQuery(true, null);
            var schedules = await _mediator.Send(query);

            // We need all schedules to calculate counts, but filter for display
            _allSchedules = schedules.ToList();

            // The counts are taken before filtering so they describe every loaded schedule.
            UpdateCounts();
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            // On failure _allSchedules and Schedules keep their earlier contents.
            SetError($"Failed to load scheduled transactions: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // ShowEmptyState depends on IsLoading, so it is raised again once loading ends,
            // whether the load succeeded or failed.
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// Replaced on each successful load; filter, search and sort changes read from it without
    /// sending a new query.
    /// </summary>
    private List<ScheduledTransactionDto> _allSchedules = new();

    private void UpdateCounts()
    {
        ActiveCount = _allSchedules.Count(s => s.IsActive);
        PausedCount = _allSchedules.Count(s => !s.IsActive);
        OverdueCount = _allSchedules.Count(s => s.IsOverdue);
    }

    /// <summary>
    /// Builds the visible list from _allSchedules in three stages (filter, search, sort) and then
    /// rebuilds Schedules with fresh item view models.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        // Filter All, or any value besides Active and Paused, keeps every schedule; Paused means
        // IsActive is false. For the sort, Amount orders by absolute value from largest down, so
        // -120 comes before 50; the default orders by NextDueDate and breaks ties by Payee.
        IEnumerable<ScheduledTransactionDto> filtered = _allSchedules;

        // Apply filter
        filtered = Filter switch
        {
            ScheduledTransactionFilter.Active => filtered.Where(s => s.IsActive),
            ScheduledTransactionFilter.Paused => filtered.Where(s => !s.IsActive),
            _ => filtered
        };

        // Apply search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The match ignores case, so the search "rent" matches a payee "Monthly Rent"; a null
            // CategoryName simply does not match.
            var search = SearchText.ToLowerInvariant();
            filtered = filtered.Where(s =>
                s.Payee.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (s.CategoryName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                s.AccountName.Contains(search, StringComparison.OrdinalIgnoreCase));
        }

        // Apply sort
        filtered = Sort switch
        {
            ScheduledTransactionSort.Payee => filtered.OrderBy(s => s.Payee),
            ScheduledTransactionSort.Amount => filtered.OrderByDescending(s => Math.Abs(s.Amount)),
            _ => filtered.OrderBy(s => s.NextDueDate).ThenBy(s => s.Payee)
        };

        // Convert to ViewModels
        var selectedId = SelectedSchedule?.Id;
        // Clearing first means the rebuilt list never keeps item instances from an earlier load.
        Schedules.Clear();
        // Every reload creates new item view models. A SelectedSchedule held from before is moved
        // to the new instance with the same Id when that schedule is still shown.
        foreach (var schedule in filtered)
        {
            var viewModel = CreateItemViewModel(schedule);
            if (selectedId != null && viewModel.Id == selectedId)
            {
                viewModel.IsSelected = true;
                SelectedSchedule = viewModel;
            }
            Schedules.Add(viewModel);
        }
        // A selected schedule the filter now hides (for example one just paused under the Active
        // filter) is refreshed too, so the detail panel acts on its current state.
        if (SelectedSchedule != null && !Schedules.Contains(SelectedSchedule)
            && _allSchedules.FirstOrDefault(s => s.Id == selectedId) is { } hidden)
        {
            SelectedSchedule = CreateItemViewModel(hidden);
        }

        // HasSchedules and ShowEmptyState are computed from the collection, so they are raised by
        // hand after it changes.
        OnPropertyChanged(nameof(HasSchedules));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    private ScheduledTransactionItemViewModel CreateItemViewModel(ScheduledTransactionDto dto)
    {
        // Each item reports its row actions through these callbacks, so an action on any row runs
        // the same handler as the matching toolbar command.
        return new ScheduledTransactionItemViewModel(dto)
        {
            OnSelected = SelectSchedule,
            OnEditRequested = EditSchedule,
            OnSkipRequested = SkipSchedule,
            OnTogglePauseRequested = TogglePauseSchedule,
            OnDeleteRequested = ConfirmDeleteSchedule,
            OnPostNowRequested = PostScheduleNow
        };
    }

    partial void OnFilterChanged(ScheduledTransactionFilter value)
    {
        // Each of these three handlers re-filters the cached list with no new query.
        ApplyFilterAndSort();
    }

    partial void OnSortChanged(ScheduledTransactionSort value)
    {
        ApplyFilterAndSort();
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilterAndSort();
    }

    #endregion

    #region Selection

    private void SelectSchedule(ScheduledTransactionItemViewModel schedule)
    {
        // Deselect previous
        if (SelectedSchedule != null)
        {
            // The previous item is cleared first so only the new item is marked as selected.
            SelectedSchedule.IsSelected = false;
        }

        // Select new
        schedule.IsSelected = true;
        SelectedSchedule = schedule;
        IsDetailPanelVisible = true;
    }

    [RelayCommand]
    private void CloseDetailPanel()
    {
        if (SelectedSchedule != null)
        {
            SelectedSchedule.IsSelected = false;
        }
        // With SelectedSchedule null, a later reload selects nothing.
        SelectedSchedule = null;
        IsDetailPanelVisible = false;
    }

    #endregion

    #region Create/Edit

    [RelayCommand]
    private void CreateSchedule()
    {
        // A new dialog is made for each create, without LoadForEdit, unlike EditSchedule.
        DialogViewModel = new ScheduledTransactionDialogViewModel(_mediator)
        {
            OnSaved = OnScheduleSaved,
            OnCancelled = CloseDialog
        };
        IsDialogOpen = true;
    }

    private void EditSchedule(ScheduledTransactionItemViewModel schedule)
    {
        ScheduleBeingModified = schedule;
        DialogViewModel = new ScheduledTransactionDialogViewModel(_mediator)
        {
            OnSaved = OnScheduleSaved,
            OnCancelled = CloseDialog
        };
        // The dialog is loaded from the item's DTO, so it reflects the data from the most recent
        // reload.
        DialogViewModel.LoadForEdit(schedule.GetDto());
        IsDialogOpen = true;
    }

    [RelayCommand]
    private void EditSelectedSchedule()
    {
        if (SelectedSchedule != null)
        {
            EditSchedule(SelectedSchedule);
        }
    }

    private void OnScheduleSaved()
    {
        // Runs in this order: broadcast the invalidation, close the dialog, then start a reload
        // without awaiting it.
        _cacheInvalidationService?.InvalidateAll("ScheduleChanged");
        CloseDialog();
        LoadSchedulesAsync();
    }

    private void CloseDialog()
    {
        IsDialogOpen = false;
        DialogViewModel = null;
        ScheduleBeingModified = null;
    }

    #endregion

    #region Actions

    /// <summary>
    /// As an async void method, any exception it does not catch could not reach a caller, so each
    /// failure is reported through SetError here.
    /// </summary>
    private async void SkipSchedule(ScheduledTransactionItemViewModel schedule)
    {
        try
        {
            var command = new SkipScheduledTransactionCommand(schedule.Id);
            await _mediator.Send(command);
            _cacheInvalidationService?.InvalidateAll("ScheduleChanged");
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to skip schedule: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task SkipSelectedScheduleAsync()
    {
        if (SelectedSchedule != null)
        {
            SkipSchedule(SelectedSchedule);
        }

        // Returns at once; the command's task does not track the skip, which runs and reports
        // errors on its own.
        await Task.CompletedTask;
    }

    private async void TogglePauseSchedule(ScheduledTransactionItemViewModel schedule)
    {
        try
        {
            // The choice between pause and resume uses the item's IsActive as it was at the last
            // reload.
            if (schedule.IsActive)
            {
                var command = new PauseScheduledTransactionCommand(schedule.Id);
                await _mediator.Send(command);
                _cacheInvalidationService?.InvalidateAll("ScheduleChanged");
            }
            else
            {
                var command = new ResumeScheduledTransactionCommand(schedule.Id);
                await _mediator.Send(command);
                _cacheInvalidationService?.InvalidateAll("ScheduleChanged");
            }
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to toggle pause state: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task TogglePauseSelectedScheduleAsync()
    {
        if (SelectedSchedule != null)
        {
            TogglePauseSchedule(SelectedSchedule);
        }

        await Task.CompletedTask;
    }

    #endregion

    #region Delete

    private void ConfirmDeleteSchedule(ScheduledTransactionItemViewModel schedule)
    {
        ScheduleBeingModified = schedule;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void DeleteSelectedSchedule()
    {
        if (SelectedSchedule != null)
        {
            ConfirmDeleteSchedule(SelectedSchedule);
        }
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Returns without action when no delete is pending, for example if confirm runs before
        // ConfirmDeleteSchedule has set a target.
        if (ScheduleBeingModified is null)
        {
            return;
        }

        try
        {
            var command = new DeleteScheduledTransactionCommand(ScheduleBeingModified.Id);
            await _mediator.Send(command);

            _cacheInvalidationService?.InvalidateAll("ScheduleDeleted");

            // If deleted selected schedule, close detail panel
            if (SelectedSchedule?.Id == ScheduleBeingModified.Id)
            {
                // The panel is closed before the reload, so the deleted item is not reselected; if
                // it stayed open, SelectedSchedule would keep an item that is no longer loaded.
                CloseDetailPanel();
            }

            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete schedule: {ex.Message}");
        }
        finally
        {
            // Closes the dialog and clears the target whether the delete succeeded or failed.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        ScheduleBeingModified = null;
    }

    #endregion

    #region Manual Posting

    private async void PostScheduleNow(ScheduledTransactionItemViewModel schedule)
    {
        try
        {
            // Posts the given schedule alone, through its next due date, even when that date is
            // still ahead.
            var command = new GenerateScheduledTransactionsCommand(schedule.NextDueDate, schedule.Id);
            var result = await _mediator.Send(command);

            // The invalidation is sent even when nothing was posted, but the list is reloaded only
            // when the result reports generated transactions.
            _cacheInvalidationService?.InvalidateAll("ScheduleGenerated");

            if (result.TransactionsGenerated > 0)
            {
                await LoadSchedulesAsync();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to post schedule: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task GenerateAllDueAsync()
    {
        try
        {
            // Unlike PostScheduleNow, the command names no schedule; as there, the page reloads
            // only when TransactionsGenerated is above zero.
            var command = new GenerateScheduledTransactionsCommand(null);
            var result = await _mediator.Send(command);

            _cacheInvalidationService?.InvalidateAll("ScheduleGenerated");

            if (result.TransactionsGenerated > 0)
            {
                await LoadSchedulesAsync();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to generate transactions: {ex.Message}");
        }
    }

    #endregion
}
