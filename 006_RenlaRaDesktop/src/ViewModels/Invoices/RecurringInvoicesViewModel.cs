/*
 * Drives a desktop screen for recurring invoice schedules. It loads customers, the schedule list
 * and a summary through mediator queries, keeps the raw list in _allSchedules, and rebuilds the
 * observable Schedules collection sorted on the client. Each row view model gets callbacks into
 * this class. Delete, pause, resume, cancel and skip each run in two steps: a Confirm*Schedule
 * method stores the target and opens a dialog, then a Confirm*Async command sends the mediator
 * command, reloads, and clears the dialog state in its finally. Changing the filter or the
 * customer re-queries, while changing the sort only re-sorts rows already loaded.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomerLookup;
using RenlaRa.Application.RecurringInvoices.Commands.CancelRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.DeleteRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.PauseRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.ResumeRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.SkipRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoices;
using RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceSummary;
using RenlaRa.Application.RecurringInvoices.Queries.GetScheduledInvoiceSends;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class RecurringInvoicesViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Every query and command on this screen goes through the mediator.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// SelectSchedule and CloseDetailPanel keep each row's IsSelected flag in step with this field,
    /// so at most one row is marked selected at a time.
    /// </summary>
    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _selectedSchedule;

    /// <summary>
    /// Sent to the query as a status, so the server does the filtering; OnFilterChanged reloads on
    /// each change.
    /// </summary>
    [ObservablePropertyAttribute]
    private RecurringInvoiceFilter _filter = RecurringInvoiceFilter.All;

    /// <summary>
    /// Applied only on the client in ApplyFilterAndSort; OnSortChanged re-sorts without a new
    /// query.
    /// </summary>
    [ObservablePropertyAttribute]
    private RecurringInvoiceSort _sort = RecurringInvoiceSort.NextGenerationDate;

    /// <summary>
    /// Its Id becomes the query's CustomerId; OnSelectedCustomerChanged reloads on each change.
    /// </summary>
    [ObservablePropertyAttribute]
    private CustomerLookupDto? _selectedCustomer;

    /// <summary>
    /// Each Is*DialogOpen flag pairs with the Schedule* field below it: the Confirm*Schedule method
    /// sets both, and the matching Cancel* method clears both.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _isDeleteDialogOpen;

    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _scheduleBeingDeleted;

    [ObservablePropertyAttribute]
    private bool _isPauseDialogOpen;

    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _scheduleBeingPaused;

    [ObservablePropertyAttribute]
    private bool _isResumeDialogOpen;

    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _scheduleBeingResumed;

    [ObservablePropertyAttribute]
    private bool _isCancelDialogOpen;

    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _scheduleBeingCancelled;

    [ObservablePropertyAttribute]
    private bool _isSkipDialogOpen;

    [ObservablePropertyAttribute]
    private RecurringInvoiceItemViewModel? _scheduleBeingSkipped;

    [ObservablePropertyAttribute]
    private bool _isDetailPanelVisible;

    /// <summary>
    /// These counters come from the parameterless summary query, so they ignore the current filter,
    /// customer and search and can differ from Schedules.Count.
    /// </summary>
    [ObservablePropertyAttribute]
    private int _totalSchedules;

    [ObservablePropertyAttribute]
    private int _activeCount;

    [ObservablePropertyAttribute]
    private int _pausedCount;

    [ObservablePropertyAttribute]
    private int _completedCount;

    [ObservablePropertyAttribute]
    private decimal _monthlyRecurringRevenue;

    [ObservablePropertyAttribute]
    private int _totalInvoicesGenerated;

    [ObservablePropertyAttribute]
    private int _dueForGenerationCount;

    /// <summary>
    /// Returns true if recurring invoice email delivery is paused via config kill switch.
    /// </summary>
    public bool IsSendingPaused
    {
        // Uses the injected provider if there is one, otherwise resolves one from the App
        // container on every read; with no provider it reports not paused. The value is computed,
        // so LoadSchedulesAsync raises its change notification on every load.
        get
        {
            var config = _emailConfiguration ?? App.GetService<RenlaRa.Application.Common.Interfaces.IEmailConfigurationProvider>();
            return config is not null && !config.AutomaticInvoiceSendingEnabled;
        }
    }

    private readonly RenlaRa.Application.Common.Interfaces.IEmailConfigurationProvider? _emailConfiguration;

    // Nullable; falls back to DI lookup when not injected.
    private readonly IRecurringInvoiceGenerationService? _generationService;

    /// <summary>
    /// Lets GenerateNowAsync ignore a second call while a run is still going.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _isGenerating;

    // Header pill state. PendingSendCount queried on LoadSchedulesAsync.
    [ObservablePropertyAttribute]
    private int _pendingSendCount;

    [ObservablePropertyAttribute]
    private bool _isScheduledSendsDialogOpen;

    /// <summary>
    /// Exists only while the scheduled-sends dialog is open; the dialog's OnClosed callback sets it
    /// back to null.
    /// </summary>
    [ObservablePropertyAttribute]
    private ScheduledSendsViewModel? _scheduledSendsViewModel;

    public bool HasPendingSends => PendingSendCount > 0;
    /// <summary>
    /// With a count of 1 this gives "1 invoice is ready to send"; with 3 it gives "3 invoices are
    /// ready to send". OnPendingSendCountChanged raises the notification.
    /// </summary>
    public string PendingSendsText => PendingSendCount == 1
        ? "1 invoice is ready to send"
        : $"{PendingSendCount} invoices are ready to send";

    /// <summary>
    /// Counts only the sends whose CanSend is true, so 5 sends with 2 sendable give 2. Any
    /// exception sets the count to 0 and is swallowed, so a failed badge query never stops
    /// LoadSchedulesAsync.
    /// </summary>
    private async Task RefreshPendingSendCountAsync()
    {
        try
        {
            var sends = await _mediator.Send(new GetScheduledInvoiceSendsQuery());
            PendingSendCount = sends.Count(s => s.CanSend);
        }
        catch
        {
            PendingSendCount = 0;
        }
    }

    /// <summary>
    /// The instance is kept in the cache. When it is restored, it reloads without awaiting, so the
    /// list and counts reflect changes made on other screens.
    /// </summary>
    public bool ShouldCache => true;

    public void OnRestoredFromCache()
    {
        _ = LoadSchedulesAsync();
    }

    public bool HasSchedules => Schedules.Count > 0;
    /// <summary>
    /// Requires no load in progress and no error, so a list emptied by a load or a failure does not
    /// show the empty state; ApplyFilterAndSort raises both notifications.
    /// </summary>
    public bool ShowEmptyState => !HasSchedules && !IsLoading && !HasError;
    /// <summary>
    /// The "C" format uses the current culture's currency; OnMonthlyRecurringRevenueChanged raises
    /// the notification.
    /// </summary>
    public string FormattedMrr => MonthlyRecurringRevenue.ToString("C");

    /// <summary>
    /// Holds the last query result in server order; ApplyFilterAndSort rebuilds Schedules from it,
    /// so sorting needs no round trip.
    /// </summary>
    private List<RecurringInvoiceListItemDto> _allSchedules = new();

    public ObservableCollection<RecurringInvoiceItemViewModel> Schedules { get; }
    = new();

    [ObservablePropertyAttribute]
    private string _searchText = string.Empty;

    public ObservableCollection<CustomerLookupDto> Customers { get; }
    = new();

    [ObservablePropertyAttribute]
    private string _generationStatus = string.Empty;

    /// <summary>
    /// The last two dependencies are optional; when they are null, GenerateNowAsync and
    /// IsSendingPaused resolve them from the App container.
    /// </summary>
    public RecurringInvoicesViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IRecurringInvoiceGenerationService? generationService = null,
        IEmailConfigurationProvider? emailConfiguration = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _generationService = generationService;
        _emailConfiguration = emailConfiguration;
    }

    #region Generation
    [RelayCommandAttribute]
    private async Task ShowScheduledSendsAsync()
    {
        // A new dialog view model is created each time the dialog opens.
        var vm = new ScheduledSendsViewModel(_mediator);
        // Clears both the open flag and the view model, then refreshes the badge without awaiting.
        vm.OnClosed = () =>
        {
            IsScheduledSendsDialogOpen = false;
            ScheduledSendsViewModel = null;
            // Refresh badge count after dialog closes
            _ = RefreshPendingSendCountAsync();
        };
        // Invalidate caches when invoices are confirmed
        vm.OnSendsCompleted = () =>
        {
            // Refreshes the badge, then asks the cache invalidation service, if one resolves, to
            // invalidate everything; any exception from this is swallowed.
            _ = RefreshPendingSendCountAsync();
            try
            {
                var cacheInvalidation = App.GetService<RenlaRa.Desktop.Services.ICacheInvalidationService>();
                cacheInvalidation?.InvalidateAll("ScheduledInvoicesConfirmed");
            }
            catch { }
        };

        ScheduledSendsViewModel = vm;
        IsScheduledSendsDialogOpen = true;
        // The dialog is opened before loading, so it is already visible while its data loads.
        await vm.LoadAsync();
    }
    [RelayCommandAttribute]
    private async Task GenerateNowAsync()
    {
        // Returns early during a run, so a double click cannot start two generations.
        if (IsGenerating)
        {
            return;
        }

        IsGenerating = true;
        GenerationStatus = string.Empty;
        ClearError();

        try
        {
            // Uses the injected service when there is one, otherwise resolves it here; an
            // exception from resolving reaches the catch below.
            var generationService = _generationService ?? App.GetRequiredService<IRecurringInvoiceGenerationService>();
            var result = await generationService.GenerateNowAsync();

            // For example, 0 gives "No invoices were due." and 4 gives "4 invoices created."
            GenerationStatus = result.InvoicesGenerated switch
            {
                0 => "No invoices were due.",
                1 => "1 invoice created.",
                _ => $"{result.InvoicesGenerated} invoices created."
            };

            // The reload runs before the error is set because LoadSchedulesAsync calls ClearError
            // first, which would wipe an error set earlier.
            await LoadSchedulesAsync();

            if (result.ErrorCount > 0)
            {
                // With one message it shows that message alone; with ErrorCount 3 it shows "3
                // schedules failed. First: " followed by the first message.
                SetError(result.Errors.Count == 1
                    ? result.Errors[0]
                    : $"{result.ErrorCount} schedules failed. First: {result.Errors[0]}");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to generate invoices: {ex.Message}");
        }
        finally
        {
            IsGenerating = false;
        }
    }
    #endregion
    /// <summary>
    /// The navigation parameter is ignored, and the load runs without awaiting.
    /// </summary>
    public void OnNavigatedTo(object? parameter) => _ = LoadSchedulesAsync();
    public void OnNavigatedFrom() { }

    [RelayCommandAttribute]
    public async Task LoadSchedulesAsync()
    {
        // IsLoading is set before the badge refresh, so the loading state also covers that query.
        IsLoading = true;
        ClearError();
        // Refresh pill count on every load.
        await RefreshPendingSendCountAsync();
        OnPropertyChanged(nameof(IsSendingPaused));

        try
        {
            // The Customers list is cleared and refilled on every load.
            var customers = await _mediator.Send(new GetCustomerLookupQuery(true));
            Customers.Clear();
            foreach (var customer in customers)
            {
                Customers.Add(customer);
            }

            // Active, Paused, Completed and Cancelled map to the matching status, and All or any
            // other value maps to null.
            var statusFilter = Filter switch
            {
                RecurringInvoiceFilter.Active => (RecurringInvoiceStatus?)
                    RecurringInvoiceStatus.Active,
                RecurringInvoiceFilter.Paused => RecurringInvoiceStatus.Paused,
                RecurringInvoiceFilter.Completed => RecurringInvoiceStatus.Completed,
                RecurringInvoiceFilter.Cancelled => RecurringInvoiceStatus.Cancelled,
                _ => null
            };

            // Whitespace-only search text is sent as null, so "   " behaves the same as an empty
            // search.
            var query = new GetRecurringInvoicesQuery
            {
                Status = statusFilter,
                CustomerId = SelectedCustomer?.Id,
                SearchTerm = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText
            };

            var schedules = await _mediator.Send(query);
            // Stores a list copy so later re-sorts do not enumerate the query result again.
            _allSchedules = schedules.ToList();

            // The summary is queried with no filter arguments, separately from the list.
            var summary = await _mediator.Send(new GetRecurringInvoiceSummaryQuery());

            TotalSchedules = summary.TotalSchedules;
            ActiveCount = summary.ActiveCount;
            PausedCount = summary.PausedCount;
            CompletedCount = summary.CompletedCount;
            MonthlyRecurringRevenue = summary.MonthlyRecurringRevenue;
            TotalInvoicesGenerated = summary.TotalInvoicesGenerated;
            DueForGenerationCount = summary.DueForGenerationCount;

            // Reached only when every query succeeds; after a failure, Schedules keeps its
            // previous rows.
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load recurring invoices: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private async Task SearchAsync()
    {
        // A search is a full reload that picks up the current SearchText.
        await LoadSchedulesAsync();
    }

    private void ApplyFilterAndSort()
    {
        var sorted = _allSchedules.AsEnumerable();

        // The default orders by NextGenerationDate, earliest first. The DateCreated option orders
        // by ModifiedAt, newest first. The OrderBy and OrderByDescending calls keep the server
        // order for equal keys.
        sorted = Sort switch
        {
            RecurringInvoiceSort.Customer => sorted.OrderBy(s => s.CustomerName),
            RecurringInvoiceSort.AmountHighest => sorted.OrderByDescending(s => s.Total),
            RecurringInvoiceSort.AmountLowest => sorted.OrderBy(s => s.Total),
            RecurringInvoiceSort.DateCreated => sorted.OrderByDescending(s => s.ModifiedAt),
            RecurringInvoiceSort.Name => sorted.OrderBy(s => s.Name),
            _ => sorted.OrderBy(s => s.NextGenerationDate)
        };

        // Item view models are created anew on each call, so a SelectedSchedule held from before
        // is not one of the new instances.
        Schedules.Clear();

        foreach (var schedule in sorted)
        {
            var viewModel = CreateItemViewModel(schedule);
            Schedules.Add(viewModel);
        }

        OnPropertyChanged(nameof(HasSchedules));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    private RecurringInvoiceItemViewModel CreateItemViewModel(RecurringInvoiceListItemDto dto)
    {
        // Every row gets callbacks into this class, so row buttons reach the same handlers as the
        // detail-panel commands.
        return new RecurringInvoiceItemViewModel(dto)
        {
            OnSelected = SelectSchedule,
            OnEditRequested = EditSchedule,
            OnDeleteRequested = ConfirmDeleteSchedule,
            OnViewGeneratedRequested = ViewGeneratedInvoices,
            OnPauseRequested = ConfirmPauseSchedule,
            OnResumeRequested = ConfirmResumeSchedule,
            OnCancelRequested = ConfirmCancelSchedule,
            OnSkipRequested = ConfirmSkipSchedule
        };
    }

    private void SelectSchedule(RecurringInvoiceItemViewModel schedule)
    {
        // Clears the flag on the previously selected row first, so only the new row shows as
        // selected.
        if (SelectedSchedule is not null)
        {
            SelectedSchedule.IsSelected = false;
        }

        schedule.IsSelected = true;
        SelectedSchedule = schedule;
        IsDetailPanelVisible = true;
    }

    [RelayCommandAttribute]
    private void CloseDetailPanel()
    {
        if (SelectedSchedule is not null)
        {
            SelectedSchedule.IsSelected = false;
        }

        SelectedSchedule = null;
        IsDetailPanelVisible = false;
    }

    [RelayCommandAttribute]
    private void CreateSchedule()
    {
        // Passes no id, unlike EditSchedule, which passes schedule.Id.
        _navigationService.NavigateTo("RecurringInvoiceEditor");
    }

    private void EditSchedule(RecurringInvoiceItemViewModel schedule)
    {
        _navigationService.NavigateTo("RecurringInvoiceEditor", schedule.Id);
    }

    [RelayCommandAttribute]
    private void EditSelectedSchedule()
    {
        if (SelectedSchedule is not null)
        {
            EditSchedule(SelectedSchedule);
        }
    }

    private void ViewGeneratedInvoices(RecurringInvoiceItemViewModel schedule)
    {
        _navigationService.NavigateTo("GeneratedInvoices", schedule.Id);
    }

    [RelayCommandAttribute]
    private void ViewSelectedGeneratedInvoices()
    {
        if (SelectedSchedule is not null)
        {
            ViewGeneratedInvoices(SelectedSchedule);
        }
    }

    private void ConfirmDeleteSchedule(RecurringInvoiceItemViewModel schedule)
    {
        // Only stores the target and opens the dialog; ConfirmDeleteAsync does the deletion.
        ScheduleBeingDeleted = schedule;
        IsDeleteDialogOpen = true;
    }

    [RelayCommandAttribute]
    private void DeleteSelectedSchedule()
    {
        if (SelectedSchedule is not null)
        {
            ConfirmDeleteSchedule(SelectedSchedule);
        }
    }

    [RelayCommandAttribute]
    private async Task ConfirmDeleteAsync()
    {
        // Returns early if the dialog was already cleared, so no command is sent without a target.
        if (ScheduleBeingDeleted is null)
        {
            return;
        }

        IsLoading = true;

        try
        {
            var command = new DeleteRecurringInvoiceCommand(ScheduleBeingDeleted.Id);
            await _mediator.Send(command);

            // Closes the detail panel before the reload if it shows the deleted schedule.
            if (SelectedSchedule?.Id == ScheduleBeingDeleted.Id)
            {
                CloseDetailPanel();
            }

            // The nested load sets IsLoading to false in its own finally, and the finally here
            // sets it again.
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete schedule: {ex.Message}");
        }
        finally
        {
            // Runs in the finally, so the dialog closes and its target is cleared whether the
            // command succeeded or failed.
            CancelDelete();
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        ScheduleBeingDeleted = null;
    }

    private void ConfirmPauseSchedule(RecurringInvoiceItemViewModel schedule)
    {
        ScheduleBeingPaused = schedule;
        IsPauseDialogOpen = true;
    }

    [RelayCommandAttribute]
    private async Task ConfirmPauseAsync()
    {
        if (ScheduleBeingPaused is null)
        {
            return;
        }

        IsLoading = true;

        try
        {
            // Follows the same send, reload, then close-in-finally sequence as ConfirmDeleteAsync,
            // but leaves the detail panel open.
            var command = new PauseRecurringInvoiceCommand(ScheduleBeingPaused.Id);
            await _mediator.Send(command);
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to pause schedule: {ex.Message}");
        }
        finally
        {
            CancelPause();
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private void CancelPause()
    {
        IsPauseDialogOpen = false;
        ScheduleBeingPaused = null;
    }

    private void ConfirmResumeSchedule(RecurringInvoiceItemViewModel schedule)
    {
        ScheduleBeingResumed = schedule;
        IsResumeDialogOpen = true;
    }

    [RelayCommandAttribute]
    private async Task ConfirmResumeAsync()
    {
        if (ScheduleBeingResumed is null)
        {
            return;
        }

        IsLoading = true;

        try
        {
            var command = new ResumeRecurringInvoiceCommand(ScheduleBeingResumed.Id);
            await _mediator.Send(command);
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to resume schedule: {ex.Message}");
        }
        finally
        {
            CancelResume();
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private void CancelResume()
    {
        IsResumeDialogOpen = false;
        ScheduleBeingResumed = null;
    }

    private void ConfirmCancelSchedule(RecurringInvoiceItemViewModel schedule)
    {
        ScheduleBeingCancelled = schedule;
        IsCancelDialogOpen = true;
    }

    [RelayCommandAttribute]
    private async Task ConfirmCancelScheduleAsync()
    {
        if (ScheduleBeingCancelled is null)
        {
            return;
        }

        IsLoading = true;

        try
        {
            // The command is sent with null as its second argument.
            var command = new CancelRecurringInvoiceCommand(ScheduleBeingCancelled.Id, null);
            await _mediator.Send(command);
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to end schedule: {ex.Message}");
        }
        finally
        {
            CancelCancelDialog();
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private void CancelCancelDialog()
    {
        IsCancelDialogOpen = false;
        ScheduleBeingCancelled = null;
    }

    private void ConfirmSkipSchedule(RecurringInvoiceItemViewModel schedule)
    {
        ScheduleBeingSkipped = schedule;
        IsSkipDialogOpen = true;
    }

    [RelayCommandAttribute]
    private async Task ConfirmSkipAsync()
    {
        if (ScheduleBeingSkipped is null)
        {
            return;
        }

        IsLoading = true;

        try
        {
            // A failure is shown as an error, and the dialog still closes in the finally.
            var command = new SkipRecurringInvoiceCommand(ScheduleBeingSkipped.Id);
            await _mediator.Send(command);
            await LoadSchedulesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to skip occurrence: {ex.Message}");
        }
        finally
        {
            CancelSkip();
            IsLoading = false;
        }
    }

    [RelayCommandAttribute]
    private void CancelSkip()
    {
        IsSkipDialogOpen = false;
        ScheduleBeingSkipped = null;
    }

    /// <summary>
    /// These are display labels only; nothing in this class maps them to RecurringInvoiceFilter
    /// values.
    /// </summary>
    public static IReadOnlyList<string> FilterOptions { get; } = new[]
    {
        "All",
        "Active",
        "Paused",
        "Completed",
        "Cancelled"
    };

    /// <summary>
    /// These are display labels only; ApplyFilterAndSort switches on the RecurringInvoiceSort enum,
    /// not on these strings.
    /// </summary>
    public static IReadOnlyList<string> SortOptions { get; } = new[]
    {
        "Next Date",
        "Customer",
        "Amount (Highest)",
        "Amount (Lowest)",
        "Date Created",
        "Name"
    };

    partial void OnFilterChanged(RecurringInvoiceFilter value)
    {
        // The status filter is applied on the server, so a change needs a full reload, started
        // without awaiting.
        _ = LoadSchedulesAsync();
    }

    partial void OnSortChanged(RecurringInvoiceSort value)
    {
        // Only re-sorts _allSchedules, so no query runs.
        ApplyFilterAndSort();
    }

    partial void OnSelectedCustomerChanged(CustomerLookupDto? value)
    {
        // The customer filter is applied on the server, so a change starts a reload without
        // awaiting.
        _ = LoadSchedulesAsync();
    }

    partial void OnMonthlyRecurringRevenueChanged(decimal value)
    {
        // FormattedMrr is computed, so its notification is raised here.
        OnPropertyChanged(nameof(FormattedMrr));
    }

    partial void OnPendingSendCountChanged(int value)
    {
        // Both badge properties are computed from PendingSendCount, so they are notified here.
        OnPropertyChanged(nameof(HasPendingSends));
        OnPropertyChanged(nameof(PendingSendsText));
    }
}
