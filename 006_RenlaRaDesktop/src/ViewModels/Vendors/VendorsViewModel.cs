using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Vendors.Commands.DeactivateVendor;
using RenlaRa.Application.Vendors.Commands.DeleteVendor;
using RenlaRa.Application.Vendors.Commands.ReactivateVendor;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Queries.GetVendors;
using RenlaRa.Application.Vendors.Queries.GetVendorSummary;
using RenlaRa.Application.Vendors.Queries.SearchVendors;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Vendors;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Vendors;

/// <summary>
/// ViewModel for the Vendors management page with left-right layout.
/// Left: Searchable/filterable vendor list
/// Right: Selected vendor details
///
/// IMPLEMENTS ICacheableViewModel:
/// - ShouldCache = true when any dialog is open (remembered on back navigation)
/// - ShouldCache = false when dialogs are closed (fresh load on next navigation)
/// - OnRestoredFromCache called when remembered after back navigation
/// </summary>
public partial class VendorsViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;

    // Cache invalidation tracking
    private bool _needsReload;

    // Selection state
    [ObservableProperty]
    private VendorItemViewModel? _selectedVendor;

    /// <summary>
    /// UI PROPERTY: Computed from Vendors collection - used for empty state display
    /// </summary>
    public bool HasVendors => Vendors.Count > 0;

    /// <summary>
    /// UI PROPERTY: True when not loading and no vendors exist
    /// </summary>
    public bool ShowEmptyState => !HasVendors && !IsLoading;

    // Filter and sort
    [ObservableProperty]
    private VendorFilter _filter = VendorFilter.All;

    [ObservableProperty]
    private VendorSort _sort = VendorSort.Name;

    // Dialog state
    [ObservableProperty]
    private bool _isDialogOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private bool _isDeactivateDialogOpen;

    [ObservableProperty]
    private VendorItemViewModel? _vendorBeingModified;

    [ObservableProperty]
    private VendorEditorDialogViewModel? _dialogViewModel;

    // Detail panel state
    [ObservableProperty]
    private bool _isDetailPanelVisible;

    // Summary statistics
    [ObservableProperty]
    private int _totalVendors;

    [ObservableProperty]
    private int _activeVendors;

    [ObservableProperty]
    private int _inactiveVendors;

    [ObservableProperty]
    private int _eligible1099Vendors;

    [ObservableProperty]
    private int _requiring1099Vendors;

    [ObservableProperty]
    private int _missingTaxIdVendors;

    [ObservableProperty]
    private decimal _totalYtdPayments;

    /// <summary>
    /// Shown until the first summary load replaces it with the handler's threshold.
    /// </summary>
    [ObservableProperty]
    private decimal _threshold1099 = 600m;

    private List<VendorListItemDto> _allVendors = new();

    public ObservableCollection<VendorItemViewModel> Vendors { get; } = new();

    [ObservableProperty]
    private string _searchText = string.Empty;

    public static IReadOnlyList<string> SortOptions { get; } = new[] { "Name", "YTD Payments", "Last Payment" };

    public VendorsViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;

        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only an invalidation of every cache marks this view for reload. Narrower cache types are
        // ignored.
        if (e.CacheType == CacheType.All)
        {
            _needsReload = true;
        }
    }

    /// <summary>
    /// Called when navigated TO this view.
    /// Checks if reload is needed before loading data.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        // The flag is reset and the dirty mark cleared before loading, since navigation always
        // reloads anyway.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }

        LoadVendorsAsync();
    }

    public void OnNavigatedFrom()
    {
        // Called when navigating away
    }

    /// <inheritdoc />
    public bool ShouldCache => IsDialogOpen || IsDeleteDialogOpen || IsDeactivateDialogOpen;

    /// <inheritdoc />
    public void OnRestoredFromCache()
    {
        // Reload if cache was invalidated
        if (_needsReload)
        {
            // A cached instance keeps its old list, so it reloads only when an invalidation
            // arrived while it was away.
            _needsReload = false;
            LoadVendorsAsync();
        }
        // Refresh UI bindings after restoration
        OnPropertyChanged(nameof(DialogViewModel));
        OnPropertyChanged(nameof(IsDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
        OnPropertyChanged(nameof(IsDeactivateDialogOpen));
    }

    /// <summary>
    /// Load vendors and summary data from the command handler.
    /// </summary>
    [RelayCommand]
    private async Task LoadVendorsAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Build query based on filter
            var query = new GetVendorsQuery(
                Filter == VendorFilter.All || Filter == VendorFilter.Inactive,
                Filter == VendorFilter.Active,
                Filter == VendorFilter.Eligible1099);

            var vendors = await _mediator.Send(query);
            // Keeps the fetched set before the local filter, so a sort change can reorder it
            // without another query.
            _allVendors = vendors.ToList();

            // Load summary statistics
            var summaryQuery = new GetVendorSummaryQuery();
            var summary = await _mediator.Send(summaryQuery);

            TotalVendors = summary.TotalVendors;
            ActiveVendors = summary.ActiveVendors;
            InactiveVendors = summary.InactiveVendors;
            Eligible1099Vendors = summary.Eligible1099Vendors;
            Requiring1099Vendors = summary.Requiring1099Vendors;
            MissingTaxIdVendors = summary.MissingTaxIdVendors;
            TotalYtdPayments = summary.TotalYtdPayments;
            Threshold1099 = summary.Threshold1099;

            // Apply filter and sort
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load vendors: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// Search vendors by name, email, or tax ID.
    /// </summary>
    [RelayCommand]
    private async Task SearchAsync()
    {
        // Blank or whitespace-only search text falls back to the full filtered load instead of a
        // search.
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            await LoadVendorsAsync();
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            // Only the Active filter reaches the search query. Any other filter is applied locally
            // to the results.
            var query = new SearchVendorsQuery(SearchText, Filter == VendorFilter.Active);
            var results = await _mediator.Send(query);
            _allVendors = results.ToList();

            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            SetError($"Failed to search vendors: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// Apply current filter and sort to vendor list.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        // Apply filter
        var filtered = _allVendors.AsEnumerable();

        // This filter runs again over whatever the last load or search returned. For example,
        // search results with the Eligible1099 filter are narrowed here, not in the query.
        filtered = Filter switch
        {
            VendorFilter.Active => filtered.Where(v => v.IsActive),
            VendorFilter.Inactive => filtered.Where(v => !v.IsActive),
            VendorFilter.Eligible1099 => filtered.Where(v => v.Is1099Eligible),
            VendorFilter.MissingTaxId => filtered.Where(v => v.NeedsTaxId),
            _ => filtered
        };

        // Apply sort
        filtered = Sort switch
        {
            VendorSort.YtdPayments => filtered.OrderByDescending(v => v.YtdPayments).ThenBy(v => v.Name),
            VendorSort.LastPayment => filtered.OrderByDescending(v => v.LastPaymentDate ?? DateOnly.MinValue).ThenBy(v => v.Name),
            _ => filtered.OrderBy(v => v.Name)
        };

        // Create view model items
        var selectedId = SelectedVendor?.Id;
        Vendors.Clear();
        foreach (var vendor in filtered)
        {
            var vm = CreateItemViewModel(vendor);
            Vendors.Add(vm);
            if (selectedId != null && vm.Id == selectedId)
            {
                SelectVendor(vm);
            }
        }
        // A selected vendor the filter now hides (for example one just deactivated under the
        // Active filter) closes the detail panel instead of leaving its old state there.
        if (SelectedVendor != null && !Vendors.Contains(SelectedVendor))
        {
            CloseDetailPanel();
        }

        // HasVendors and ShowEmptyState are computed from Vendors, so bindings only see a new
        // value when these notifications are raised.
        OnPropertyChanged(nameof(HasVendors));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    private VendorItemViewModel CreateItemViewModel(VendorListItemDto dto)
    {
        // Each list item calls back into this view model for selection and for every row action.
        // Items are rebuilt on each filter or sort, so these callbacks are rebound each time.
        var vm = new VendorItemViewModel(dto)
        {
            OnSelected = SelectVendor,
            OnEditRequested = EditVendor,
            OnDeactivateRequested = ConfirmDeactivateVendor,
            OnReactivateRequested = ReactivateVendor,
            OnDeleteRequested = ConfirmDeleteVendor
        };
        return vm;
    }

    /// <summary>
    /// Select a vendor and show details panel.
    /// </summary>
    private void SelectVendor(VendorItemViewModel vendor)
    {
        // Clears the previous item's flag so at most one list item shows as selected.
        if (SelectedVendor != null)
        {
            SelectedVendor.IsSelected = false;
        }

        vendor.IsSelected = true;
        SelectedVendor = vendor;
        IsDetailPanelVisible = true;
    }

    [RelayCommand]
    private void CloseDetailPanel()
    {
        if (SelectedVendor != null)
        {
            SelectedVendor.IsSelected = false;
        }
        SelectedVendor = null;
        IsDetailPanelVisible = false;
    }

    /// <summary>
    /// Open create dialog.
    /// </summary>
    [RelayCommand]
    private void CreateVendor()
    {
        DialogViewModel = new VendorEditorDialogViewModel(_mediator)
        {
            OnSaved = OnVendorSaved,
            OnCancelled = CloseDialog
        };
        IsDialogOpen = true;
    }

    /// <summary>
    /// Open edit dialog for a vendor.
    /// </summary>
    private void EditVendor(VendorItemViewModel vendor)
    {
        VendorBeingModified = vendor;
        DialogViewModel = new VendorEditorDialogViewModel(_mediator)
        {
            OnSaved = OnVendorSaved,
            OnCancelled = CloseDialog
        };
        // The callbacks are assigned before LoadForEdit so the editor has them from the start.
        DialogViewModel.LoadForEdit(vendor.Id);
        IsDialogOpen = true;
    }

    [RelayCommand]
    private void EditSelectedVendor()
    {
        if (SelectedVendor != null)
        {
            EditVendor(SelectedVendor);
        }
    }

    /// <summary>
    /// Called when vendor save completes successfully.
    /// </summary>
    private void OnVendorSaved()
    {
        // Invalidation runs first so other cached views reload too. The dialog then closes, and
        // this list refreshes.
        _cacheInvalidationService?.InvalidateAll("VendorSaved");
        CloseDialog();
        LoadVendorsAsync();
    }

    /// <summary>
    /// Close the dialog.
    /// </summary>
    private void CloseDialog()
    {
        // Dropping DialogViewModel discards the editor state, so the next create or edit starts
        // from a fresh instance.
        IsDialogOpen = false;
        DialogViewModel = null;
        VendorBeingModified = null;
    }

    /// <summary>
    /// Confirm deactivation of a vendor.
    /// </summary>
    private void ConfirmDeactivateVendor(VendorItemViewModel vendor)
    {
        VendorBeingModified = vendor;
        IsDeactivateDialogOpen = true;
    }

    [RelayCommand]
    private void DeactivateSelectedVendor()
    {
        if (SelectedVendor != null)
        {
            ConfirmDeactivateVendor(SelectedVendor);
        }
    }

    /// <summary>
    /// Confirm the deactivation and call command handler.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmDeactivateAsync()
    {
        // No target means the dialog was cancelled or already handled, so nothing is sent.
        if (VendorBeingModified == null) return;

        try
        {
            await _mediator.Send(new DeactivateVendorCommand(VendorBeingModified.Id));
            _cacheInvalidationService?.InvalidateAll("VendorDeleted");
            await LoadVendorsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to deactivate vendor: {ex.Message}");
        }
        finally
        {
            // The confirmation closes and VendorBeingModified is cleared whether the command
            // succeeded or threw.
            CancelDeactivate();
        }
    }

    /// <summary>
    /// Cancel the deactivation.
    /// </summary>
    [RelayCommand]
    private void CancelDeactivate()
    {
        IsDeactivateDialogOpen = false;
        VendorBeingModified = null;
    }

    /// <summary>
    /// Reactivate an inactive vendor.
    /// </summary>
    private async void ReactivateVendor(VendorItemViewModel vendor)
    {
        try
        {
            await _mediator.Send(new ReactivateVendorCommand(vendor.Id));
            // The cache reason string matches the one used after a save.
            _cacheInvalidationService?.InvalidateAll("VendorSaved");
            await LoadVendorsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to reactivate vendor: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ReactivateSelectedVendorAsync()
    {
        if (SelectedVendor != null)
        {
            try
            {
                await _mediator.Send(new ReactivateVendorCommand(SelectedVendor.Id));
                _cacheInvalidationService?.InvalidateAll("VendorSaved");
                await LoadVendorsAsync();
            }
            catch (Exception ex)
            {
                SetError($"Failed to reactivate vendor: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Confirm deletion of a vendor.
    /// </summary>
    private void ConfirmDeleteVendor(VendorItemViewModel vendor)
    {
        VendorBeingModified = vendor;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void DeleteSelectedVendor()
    {
        if (SelectedVendor != null)
        {
            ConfirmDeleteVendor(SelectedVendor);
        }
    }

    /// <summary>
    /// Confirm the deletion and call command handler.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (VendorBeingModified == null) return;

        try
        {
            await _mediator.Send(new DeleteVendorCommand(VendorBeingModified.Id));
            _cacheInvalidationService?.InvalidateAll("VendorDeleted");
            // Checked before CancelDelete in finally clears VendorBeingModified. The detail panel
            // closes so it no longer shows the removed vendor.
            if (SelectedVendor?.Id == VendorBeingModified.Id)
            {
                CloseDetailPanel();
            }
            await LoadVendorsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete vendor: {ex.Message}");
        }
        finally
        {
            // This runs even after a failed delete, so the dialog never stays open with a stale
            // target.
            CancelDelete();
        }
    }

    /// <summary>
    /// Cancel the deletion.
    /// </summary>
    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        VendorBeingModified = null;
    }

    partial void OnFilterChanged(VendorFilter value)
    {
        // Changing the filter re-queries because the query arguments depend on it. A sort change
        // only reorders _allVendors.
        LoadVendorsAsync();
    }

    partial void OnSortChanged(VendorSort value)
    {
        ApplyFilterAndSort();
    }

    partial void OnSearchTextChanged(string value)
    {
    }
}
