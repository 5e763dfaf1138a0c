/*
 * Backs a mileage log screen: it loads vehicles and trip entries through MediatR queries, holds
 * the date, vehicle, search, purpose and sort filters, and shows a list plus totals. Every filter
 * change starts a fresh entries load without awaiting it, and a version counter lets only the
 * newest load write to Entries and Summary. Rows are item view models whose select, edit and
 * delete callbacks route back here, where the trip, delete and vehicle dialogs are opened and
 * closed through paired visibility flags and dialog view models. A cache invalidation service
 * marks the data stale, and navigation or restoring the cached view then reloads it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Mileage.Commands.DeleteMileageEntry;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Application.Mileage.Queries.GetMileageEntries;
using RenlaRa.Application.Mileage.Queries.GetVehicleLookup;

namespace RenlaRa.Desktop.ViewModels.Mileage;

public partial class MileageLogViewModel : ViewModelBase, RenlaRa.Desktop.Services.INavigationAware, RenlaRa.Desktop.Services.ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly RenlaRa.Desktop.Services.IDesktopSettingsService? _settingsService;
    private readonly RenlaRa.Application.AI.Interfaces.IChatAIService? _chatAIService;
    private readonly RenlaRa.Desktop.Services.ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set by an invalidation of all caches and consumed by the next navigation or cache restore,
    /// which then reloads.
    /// </summary>
    private bool _needsReload;
    /// <summary>
    /// Incremented at the start of each entries load; a load whose captured value no longer matches
    /// discards its result.
    /// </summary>
    private int _entriesLoadVersion;

    public MileageLogViewModel(IMediator mediator, RenlaRa.Desktop.Services.IDesktopSettingsService? settingsService = null, RenlaRa.Application.AI.Interfaces.IChatAIService? chatAIService = null, RenlaRa.Desktop.Services.ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _settingsService = settingsService;
        _chatAIService = chatAIService;
        _cacheInvalidationService = cacheInvalidationService;
        // The services are optional, so every later use goes through a null check; without the
        // invalidation service this view is never marked stale.
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, RenlaRa.Desktop.Services.CacheInvalidatedEventArgs e)
    {
        // Only a full invalidation marks this view stale; narrower cache types are ignored here.
        if (e.CacheType == RenlaRa.Desktop.Services.CacheType.All)
        {
            _needsReload = true;
        }
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Navigating here always reloads, so a pending stale flag and the service's dirty mark for
        // All are cleared as already handled.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(RenlaRa.Desktop.Services.CacheType.All);
        }
        _ = LoadDataAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// The view is kept cached only while a dialog is open, so returning to it restores that dialog
    /// instead of rebuilding the screen.
    /// </summary>
    public bool ShouldCache => IsTripDialogOpen || IsVehicleManagementOpen || IsDeleteDialogOpen;

    public void OnRestoredFromCache()
    {
        // Unlike navigation, a restore reloads only when the data was marked stale.
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadDataAsync();
        }
        // Re-raising these lets a freshly attached view pick up the dialog state that was current
        // when it was cached.
        OnPropertyChanged(nameof(TripDialogViewModel));
        OnPropertyChanged(nameof(IsTripDialogOpen));
        OnPropertyChanged(nameof(IsVehicleManagementOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
    }

    public ObservableCollection<MileageEntryItemViewModel> Entries { get; } = new();

    // For the vehicle picker
    public ObservableCollection<VehicleLookupDto> Vehicles { get; } = new();

    // Searching, sorting, filtering
    public static IReadOnlyList<string> SortOptions { get; } = new[] { "Date", "Miles", "Deduction" };

    [ObservableProperty]
    public partial DateOnly StartDate { get; set; } = DateOnly.FromDateTime(DateTime.Today.AddMonths(-18));

    /// <summary>
    /// Defaults to the last day of the current month, taken from DaysInMonth, so in a 30-day month
    /// EndDate is the 30th; StartDate defaults to 18 months before today.
    /// </summary>
    [ObservableProperty]
    public partial DateOnly EndDate { get; set; } = new DateOnly(DateTime.Today.Year, DateTime.Today.Month, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month));

    // DateTime accessors for view binding
    public DateTime? StartDateAsDateTime
    {
        get => StartDate.ToDateTime(TimeOnly.MinValue);
        // A null from the date picker is ignored, so clearing the control keeps the previous date
        // rather than changing the filter.
        set { if (value.HasValue) StartDate = DateOnly.FromDateTime(value.Value); }
    }

    public DateTime? EndDateAsDateTime
    {
        get => EndDate.ToDateTime(TimeOnly.MinValue);
        set { if (value.HasValue) EndDate = DateOnly.FromDateTime(value.Value); }
    }

    [ObservableProperty]
    public partial Guid? SelectedVehicleId { get; set; }

    [ObservableProperty]
    public partial string SearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial MileageSort Sort { get; set; } = MileageSort.Date;

    // Trip purpose is free text, so the purpose filter offers "All" and each purpose the loaded trips use.
    public ObservableCollection<string> PurposeFilterOptions { get; } = new() { "All" };

    /// <summary>
    /// Applied on the client after the query returns, not sent with it; null and "All" both mean no
    /// purpose filter.
    /// </summary>
    [ObservableProperty]
    public partial string? SelectedPurposeFilter { get; set; } = "All";

    // Entry detail state
    [ObservableProperty]
    public partial MileageEntryItemViewModel? SelectedEntry { get; set; }

    // Dialog visibility
    [ObservableProperty]
    public partial bool IsTripDialogOpen { get; set; }

    [ObservableProperty]
    public partial bool IsVehicleManagementOpen { get; set; }

    [ObservableProperty]
    public partial bool IsDeleteDialogOpen { get; set; }

    // Dialog ViewModels
    [ObservableProperty]
    public partial MileageTripDialogViewModel? TripDialogViewModel { get; set; }

    [ObservableProperty]
    public partial VehicleManagementViewModel? VehicleManagementViewModel { get; set; }

    // Entry being edited or deleted
    [ObservableProperty]
    public partial MileageEntryItemViewModel? EntryBeingModified { get; set; }

    // Summary
    [ObservableProperty]
    public partial MileageSummaryDto? Summary { get; set; }

    // Computed properties
    public decimal TotalMiles => Summary?.TotalMiles ?? 0m;
    public decimal TotalDeduction => Summary?.TotalDeduction ?? 0m;
    public int TripCount => Summary?.TripCount ?? 0;
    public decimal CurrentRate => Summary?.CurrentRate ?? 0m;
    public bool HasEntries => Entries.Count > 0;
    /// <summary>
    /// Depends on IsLoading, so the loader raises this change after clearing the flag; otherwise
    /// the empty state would not be re-evaluated.
    /// </summary>
    public bool ShowEmptyState => !HasEntries && !IsLoading;

    // Commands

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Load lookup data
            var lookupResult = await _mediator.Send(new GetVehicleLookupQuery());
            // The list is rebuilt on every full load, with a placeholder whose Id is Guid.Empty
            // placed first; the entries query turns that Id into no vehicle filter.
            Vehicles.Clear();
            // Add "All Vehicles" option at the start
            Vehicles.Add(new VehicleLookupDto { Id = Guid.Empty, DisplayName = "All Vehicles", IsDefault = false });
            foreach (var v in lookupResult)
                Vehicles.Add(v);

            // Awaited inside the try so a failure in the entries query becomes the error message
            // set below.
            await LoadEntriesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// Fires on every filter, date or sort change without awaiting, so several loads can overlap;
    /// only the most recently started one clears and refills Entries from its result.
    /// </summary>
    private async Task LoadEntriesAsync()
    {
        // Captured before the await; any load started later bumps the counter and makes this one
        // return without touching Summary or Entries.
        var version = ++_entriesLoadVersion;
        // The Guid.Empty "All Vehicles" choice and blank or whitespace search text both become
        // null, which the query receives as no filter.
        var query = new GetMileageEntriesQuery
        {
            StartDate = StartDate,
            EndDate = EndDate,
            VehicleId = SelectedVehicleId == Guid.Empty ? null : SelectedVehicleId,
            SearchTerm = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
        };

        var result = await _mediator.Send(query);
        if (version != _entriesLoadVersion)
            return;

        // Summary
        Summary = result.Summary;
        // Summary comes from the server query, so its totals ignore the purpose filter applied
        // below; the computed totals read Summary and need these notifications to refresh.
        OnPropertyChanged(nameof(TotalMiles));
        OnPropertyChanged(nameof(TotalDeduction));
        OnPropertyChanged(nameof(TripCount));
        OnPropertyChanged(nameof(CurrentRate));

        // New purposes from each result are appended; existing options are kept, so the list only
        // grows across loads.
        foreach (var purpose in result.Entries.Select(e => e.Purpose).Distinct().Where(p => !PurposeFilterOptions.Contains(p)))
            PurposeFilterOptions.Add(purpose);
        var entries = SelectedPurposeFilter is null or "All"
            ? result.Entries
            : result.Entries.Where(e => e.Purpose == SelectedPurposeFilter).ToList();

        // Apply client-side sort as a layer on top of server (sorting is done
        // here so it's instant and doesn't require different query variants)
        IOrderedEnumerable<MileageEntryListItemDto> sorted = Sort switch
        {
            MileageSort.Miles      => entries.OrderByDescending(e => e.EffectiveMiles),
            MileageSort.Deduction  => entries.OrderByDescending(e => e.DeductionAmount),
            _                      => entries.OrderByDescending(e => e.Date),
        };

        // All three sorts are descending, so the newest date or the largest miles or deduction
        // comes first; the list is cleared and refilled rather than updated in place.
        Entries.Clear();
        foreach (var dto in sorted)
        {
            var itemVm = CreateItemViewModel(dto);
            Entries.Add(itemVm);
        }

        // HasEntries reads Entries.Count, and refilling the collection raises no change for these
        // computed properties by itself.
        OnPropertyChanged(nameof(HasEntries));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Each row's select, edit and delete actions call back into this view model, so row buttons
    /// and the toolbar commands share the same handlers.
    /// </summary>
    private MileageEntryItemViewModel CreateItemViewModel(MileageEntryListItemDto dto)
    {
        return new MileageEntryItemViewModel(dto)
        {
            OnSelected = SelectEntry,
            OnEditRequested = EditEntry,
            OnDeleteRequested = ConfirmDeleteEntry,
        };
    }

    /// <summary>
    /// Clearing the previous flag keeps at most one row marked selected.
    /// </summary>
    private void SelectEntry(MileageEntryItemViewModel entry)
    {
        // Deselect previous
        if (SelectedEntry != null)
            SelectedEntry.IsSelected = false;

        entry.IsSelected = true;
        SelectedEntry = entry;
    }

    [RelayCommand]
    private void ClearSelection()
    {
        if (SelectedEntry != null)
            SelectedEntry.IsSelected = false;
        SelectedEntry = null;
    }

    /// <summary>
    /// Fetches a fresh vehicle list for the dialog instead of reusing Vehicles, so the dialog never
    /// sees the "All Vehicles" placeholder.
    /// </summary>
    [RelayCommand]
    private async Task AddTripAsync()
    {
        // Load vehicles for the dialog
        var vehicles = await _mediator.Send(new GetVehicleLookupQuery());

        TripDialogViewModel = new MileageTripDialogViewModel(_mediator, vehicles.ToList(), _settingsService, _chatAIService)
        {
            OnSaved = OnTripSaved,
            OnCancelled = CloseTripDialog,
        };
        IsTripDialogOpen = true;
    }

    /// <summary>
    /// EntryBeingModified is set at once, while the dialog opens only after the vehicle lookup and
    /// the entry load finish.
    /// </summary>
    private void EditEntry(MileageEntryItemViewModel entry)
    {
        EntryBeingModified = entry;
        _ = OpenEditDialogAsync(entry);
    }

    private async Task OpenEditDialogAsync(MileageEntryItemViewModel entry)
    {
        var vehicles = await _mediator.Send(new GetVehicleLookupQuery());

        TripDialogViewModel = new MileageTripDialogViewModel(_mediator, vehicles.ToList(), _settingsService, _chatAIService)
        {
            OnSaved = OnTripSaved,
            OnCancelled = CloseTripDialog,
        };
        // Loading the entry before setting IsTripDialogOpen means the dialog appears already
        // filled in.
        await TripDialogViewModel.LoadForEditAsync(entry.Id);
        IsTripDialogOpen = true;
    }

    [RelayCommand]
    private void EditSelectedEntry()
    {
        if (SelectedEntry != null)
            EditEntry(SelectedEntry);
    }

    private void OnTripSaved()
    {
        // Invalidating all caches lets other views reload the changed mileage data when they are
        // next shown.
        _cacheInvalidationService?.InvalidateAll("MileageSaved");
        CloseTripDialog();
        // Only the entries are reloaded, since saving a trip leaves the vehicle list as it was.
        _ = LoadEntriesAsync();
    }

    /// <summary>
    /// Shared by save and cancel, so both paths drop the dialog view model and the entry being
    /// edited.
    /// </summary>
    private void CloseTripDialog()
    {
        IsTripDialogOpen = false;
        TripDialogViewModel = null;
        EntryBeingModified = null;
    }

    /// <summary>
    /// Only records the target and shows the confirmation; nothing is deleted until
    /// ConfirmDeleteAsync runs.
    /// </summary>
    private void ConfirmDeleteEntry(MileageEntryItemViewModel entry)
    {
        EntryBeingModified = entry;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void DeleteSelectedEntry()
    {
        if (SelectedEntry != null)
            ConfirmDeleteEntry(SelectedEntry);
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Returns when no deletion is pending, for example when the command runs after the dialog
        // was cancelled.
        if (EntryBeingModified == null)
            return;

        try
        {
            await _mediator.Send(new DeleteMileageEntryCommand { Id = EntryBeingModified.Id });

            _cacheInvalidationService?.InvalidateAll("MileageDeleted");

            // Deselect if being viewed
            if (SelectedEntry?.Id == EntryBeingModified.Id)
                ClearSelection();

            // Runs only after the delete succeeds; when the command throws, this is skipped and
            // the error is shown instead.
            await LoadEntriesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete entry: {ex.Message}");
        }
        finally
        {
            // Runs on success and failure alike, closing the confirmation and clearing
            // EntryBeingModified only after the code above has used its Id.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        EntryBeingModified = null;
    }

    [RelayCommand]
    private void ManageVehicles()
    {
        VehicleManagementViewModel = new VehicleManagementViewModel(_mediator)
        {
            OnClosed = CloseVehicleManagement
        };
        IsVehicleManagementOpen = true;
        VehicleManagementViewModel.LoadVehiclesCommand.Execute(null);
    }

    private void CloseVehicleManagement()
    {
        IsVehicleManagementOpen = false;
        VehicleManagementViewModel = null;
        // Closing the panel runs a full load, rebuilding the vehicle picker and the entries so
        // changes made in the panel show here.
        _ = LoadDataAsync();
    }

    // Quick presets
    [RelayCommand]
    private void SetThisYear()
    {
        // Setting StartDate then EndDate starts two entries loads; the version counter makes the
        // first one, which saw the new start but the old end, discard its result.
        StartDate = new DateOnly(DateTime.Today.Year, 1, 1);
        EndDate = DateOnly.FromDateTime(DateTime.Today);
    }

    [RelayCommand]
    private void SetLastYear()
    {
        // Covers the whole previous calendar year, from January 1 to December 31.
        var year = DateTime.Today.Year - 1;
        StartDate = new DateOnly(year, 1, 1);
        EndDate = new DateOnly(year, 12, 31);
    }

    [RelayCommand]
    private void SetThisMonth()
    {
        // Runs from the first of the current month up to today, not to the month's last day as the
        // default EndDate does.
        var now = DateTime.Today;
        StartDate = new DateOnly(now.Year, now.Month, 1);
        EndDate = DateOnly.FromDateTime(now);
    }

    // Watch filter changes
    partial void OnStartDateChanged(DateOnly value)
    {
        // The DateTime wrappers are computed, so their change must be raised here for the date
        // pickers to update.
        OnPropertyChanged(nameof(StartDateAsDateTime));
        _ = LoadEntriesAsync();
    }

    partial void OnEndDateChanged(DateOnly value)
    {
        OnPropertyChanged(nameof(EndDateAsDateTime));
        _ = LoadEntriesAsync();
    }

    partial void OnSelectedVehicleIdChanged(Guid? value)
    {
        _ = LoadEntriesAsync();
    }

    partial void OnSearchTextChanged(string value)
    {
        _ = LoadEntriesAsync();
    }

    partial void OnSelectedPurposeFilterChanged(string? value)
    {
        _ = LoadEntriesAsync();
    }

    /// <summary>
    /// Sort changes also requery the server, even though the ordering itself happens on the client.
    /// </summary>
    partial void OnSortChanged(MileageSort value)
    {
        _ = LoadEntriesAsync();
    }
}
