/*
 * Drives the customer list screen. Customers and summary statistics are fetched through MediatR
 * into _allCustomers, and the bound Customers collection is rebuilt from that list by the current
 * filter and sort. A Filter change re-queries, while a Sort change only re-sorts locally. Each row
 * item carries callbacks back into this view model for select, edit, deactivate, reactivate and
 * delete. Deactivate and delete are two-step: CustomerBeingModified holds the target from the
 * request until confirm or cancel. Every data-changing action calls InvalidateAll on the optional
 * cache service and then reloads.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Customers.Commands.DeactivateCustomer;
using RenlaRa.Application.Customers.Commands.DeleteCustomer;
using RenlaRa.Application.Customers.Commands.ReactivateCustomer;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomers;
using RenlaRa.Application.Customers.Queries.GetCustomerSummary;
using RenlaRa.Application.Customers.Queries.SearchCustomers;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Customers;

/// <summary>
/// Customer list page: filtering, sorting, search, summary statistics,
/// the detail panel and the editor and confirmation dialogs.
/// </summary>
public partial class CustomersViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Holds the last query or search result before local filtering. ApplyFilterAndSort derives
    /// Customers from it, so re-sorting never sends a query.
    /// </summary>
    private List<CustomerListItemDto> _allCustomers = [];
    /// <summary>
    /// Set by OnCacheInvalidated and cleared by OnNavigatedTo or OnRestoredFromCache.
    /// </summary>
    private bool _needsReload = false;

    /// <summary>
    /// This is a computed property with no backing notification, so ApplyFilterAndSort raises its
    /// change after each rebuild.
    /// </summary>
    public bool HasCustomers => Customers.Count > 0;
    /// <summary>
    /// This also depends on IsLoading, so it is re-announced again when a load or search ends.
    /// </summary>
    public bool ShowEmptyState => !HasCustomers && !IsLoading;

    public ObservableCollection<CustomerItemViewModel> Customers { get; } = [];

    [ObservableProperty]
    private CustomerItemViewModel? _selectedCustomer;

    [ObservableProperty]
    private CustomerFilter _filter = CustomerFilter.Active;

    [ObservableProperty]
    private CustomerSort _sort = CustomerSort.Name;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isDialogOpen = false;

    [ObservableProperty]
    private bool _isDeleteDialogOpen = false;

    [ObservableProperty]
    private bool _isDeactivateDialogOpen = false;

    [ObservableProperty]
    private CustomerItemViewModel? _customerBeingModified;

    [ObservableProperty]
    private CustomerEditorDialogViewModel? _dialogViewModel;

    [ObservableProperty]
    private bool _isDetailPanelVisible = false;

    [ObservableProperty]
    private int _totalCustomers = 0;

    [ObservableProperty]
    private int _activeCustomers = 0;

    [ObservableProperty]
    private int _inactiveCustomers = 0;

    [ObservableProperty]
    private decimal _totalOutstandingAR = 0;

    public CustomersViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;

        // The service is optional. Without it no invalidation events arrive, and every later call
        // to it is skipped through the null-conditional operator.
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only CacheType.All marks this page stale; any other cache type is ignored here.
        if (e.CacheType == CacheType.All)
        {
            _needsReload = true;
        }
    }

    /// <summary>
    /// Called on navigation to this view model.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        // A load runs below whether or not the flag is set. The flag only decides whether the
        // service's dirty marker for All gets cleared.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }
        // The load is not awaited, which leaves no caller to catch errors, but LoadCustomersAsync
        // reports its own through SetError.
        _ = LoadCustomersAsync();
    }

    /// <summary>
    /// Called when navigating away from this view model.
    /// </summary>
    public void OnNavigatedFrom() { }

    /// <summary>
    /// Whether this view model should be cached.
    /// Returns true if a modal dialog is open.
    /// </summary>
    public bool ShouldCache => IsDialogOpen || IsDeleteDialogOpen || IsDeactivateDialogOpen;

    /// <summary>
    /// Called when this view model is restored from cache.
    /// </summary>
    public void OnRestoredFromCache()
    {
        // A restored instance keeps its existing list and reloads only when an All invalidation
        // arrived while it was cached.
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadCustomersAsync();
        }

        // Re-open any open dialogs
        OnPropertyChanged(nameof(DialogViewModel));
        // Raising these again lets a newly attached view pick up the dialog state that the cached
        // instance still holds.
        OnPropertyChanged(nameof(IsDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
        OnPropertyChanged(nameof(IsDeactivateDialogOpen));
    }

    partial void OnFilterChanged(CustomerFilter value)
    {
        // The query's inclusion flags depend on Filter, so a change re-queries. LoadCustomersAsync
        // ignores SearchText, so any search result shown is replaced.
        _ = LoadCustomersAsync();
    }

    partial void OnSortChanged(CustomerSort value)
    {
        // Sorting reuses _allCustomers, so no mediator call is made.
        ApplyFilterAndSort();
    }

    [RelayCommand]
    private async Task LoadCustomersAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Active sends IncludeInactive false and ActiveOnly true. All and Inactive both send
            // IncludeInactive true and ActiveOnly false, so ApplyFilterAndSort separates out the
            // inactive rows for Inactive.
            var query = new GetCustomersQuery(
                IncludeInactive: Filter == CustomerFilter.All || Filter == CustomerFilter.Inactive,
                ActiveOnly: Filter == CustomerFilter.Active
            );

            var customerList = await _mediator.Send(query);
            // Copying to a list lets ApplyFilterAndSort enumerate the result again on every later
            // sort change.
            _allCustomers = [.. customerList];

            // Load stats
            var statsQuery = new GetCustomerSummaryQuery();
            // If the summary query throws, _allCustomers already holds the new list but
            // ApplyFilterAndSort is skipped, so the visible rows stay as before.
            var stats = await _mediator.Send(statsQuery);

            TotalCustomers = stats.TotalCustomers;
            ActiveCustomers = stats.ActiveCustomers;
            InactiveCustomers = stats.InactiveCustomers;
            TotalOutstandingAR = stats.TotalOutstandingAR;

            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load customers: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // ShowEmptyState depends on IsLoading, so it must be raised again once IsLoading is
            // false.
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        // An empty or whitespace search runs a full load, which also refreshes the statistics. A
        // real search leaves the statistics unchanged.
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            await LoadCustomersAsync();
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            // Only ActiveOnly is sent. Under the Inactive filter the active matches are removed
            // afterwards by ApplyFilterAndSort.
            var query = new SearchCustomersQuery(
                SearchText,
                ActiveOnly: Filter == CustomerFilter.Active
            );

            var results = await _mediator.Send(query);
            _allCustomers = [.. results];
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            SetError($"Failed to search customers: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    private void ApplyFilterAndSort()
    {
        IEnumerable<CustomerListItemDto> filtered = _allCustomers;

        // The filter is applied again locally. This matters for the Inactive case, which the
        // server queries do not narrow.
        filtered = Filter switch
        {
            CustomerFilter.Active => filtered.Where(c => c.IsActive),
            CustomerFilter.Inactive => filtered.Where(c => !c.IsActive),
            _ => filtered
        };

        // LastInvoice puts the newest first, and a null date counts as DateOnly.MinValue, so
        // customers never invoiced sort last. Two customers with the same date, or both without
        // one, fall back to name order.
        filtered = Sort switch
        {
            CustomerSort.LastInvoice => filtered.OrderByDescending(c => c.LastInvoiceDate ?? DateOnly.MinValue).ThenBy(c => c.Name),
            CustomerSort.OutstandingBalance => filtered.OrderByDescending(c => c.OutstandingBalance).ThenBy(c => c.Name),
            _ => filtered.OrderBy(c => c.Name)
        };

        // The item view models are rebuilt from scratch, so SelectedCustomer is moved below to the
        // new instance with the same Id, or the detail panel closes when that customer is gone.
        var selectedId = SelectedCustomer?.Id;
        // Clearing and re-adding raises one collection notification per item rather than a single
        // reset.
        Customers.Clear();
        foreach (var dto in filtered)
        {
            var itemVm = CreateItemViewModel(dto);
            Customers.Add(itemVm);
        }

        if (selectedId != null)
        {
            var match = Customers.FirstOrDefault(c => c.Id == selectedId);
            if (match != null)
            {
                match.IsSelected = true;
                SelectedCustomer = match;
            }
            else
            {
                // The selected customer is no longer in the list, for example after deactivation
                // under the Active filter, so the selection and the panel are dropped.
                CloseDetailPanel();
            }
        }

        OnPropertyChanged(nameof(HasCustomers));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// The callbacks route each row's buttons to the handlers below. Every rebuild therefore
    /// produces freshly wired items.
    /// </summary>
    private CustomerItemViewModel CreateItemViewModel(CustomerListItemDto dto)
    {
        return new CustomerItemViewModel(dto)
        {
            OnSelected = SelectCustomer,
            OnEditRequested = EditCustomer,
            OnDeactivateRequested = ConfirmDeactivateCustomer,
            OnReactivateRequested = ReactivateCustomer,
            OnDeleteRequested = ConfirmDeleteCustomer
        };
    }

    private void SelectCustomer(CustomerItemViewModel customer)
    {
        // The previous row is unmarked first, so at most one item shows as selected.
        if (SelectedCustomer != null)
        {
            SelectedCustomer.IsSelected = false;
        }

        customer.IsSelected = true;
        SelectedCustomer = customer;
        IsDetailPanelVisible = true;
    }

    [RelayCommand]
    private void CloseDetailPanel()
    {
        if (SelectedCustomer != null)
        {
            SelectedCustomer.IsSelected = false;
        }
        SelectedCustomer = null;
        IsDetailPanelVisible = false;
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        // Create and edit each build a new editor instance, so no field values carry over from an
        // earlier dialog.
        DialogViewModel = new CustomerEditorDialogViewModel(_mediator)
        {
            OnSaved = OnCustomerSaved,
            OnCancelled = CloseDialog
        };
        IsDialogOpen = true;
    }

    private void EditCustomer(CustomerItemViewModel customer)
    {
        CustomerBeingModified = customer;
        DialogViewModel = new CustomerEditorDialogViewModel(_mediator)
        {
            OnSaved = OnCustomerSaved,
            OnCancelled = CloseDialog
        };
        // The edit target is loaded by Id into the new editor before the dialog is shown.
        DialogViewModel.LoadForEdit(customer.Id);
        IsDialogOpen = true;
    }

    [RelayCommand]
    private void EditSelectedCustomer()
    {
        if (SelectedCustomer != null)
        {
            EditCustomer(SelectedCustomer);
        }
    }

    private void OnCustomerSaved()
    {
        // Invalidation runs first and the dialog closes before the reload starts, so the list
        // refreshes behind a closed dialog.
        _cacheInvalidationService?.InvalidateAll("CustomerSaved");
        CloseDialog();
        _ = LoadCustomersAsync();
    }

    private void CloseDialog()
    {
        IsDialogOpen = false;
        DialogViewModel = null;
        CustomerBeingModified = null;
    }

    private void ConfirmDeactivateCustomer(CustomerItemViewModel customer)
    {
        CustomerBeingModified = customer;
        IsDeactivateDialogOpen = true;
    }

    [RelayCommand]
    private void DeactivateSelectedCustomer()
    {
        if (SelectedCustomer != null)
        {
            ConfirmDeactivateCustomer(SelectedCustomer);
        }
    }

    [RelayCommand]
    private async Task ConfirmDeactivateAsync()
    {
        // No request is sent when no target is set, for example after CancelDeactivate has cleared
        // it.
        if (CustomerBeingModified == null) return;

        try
        {
            var cmd = new DeactivateCustomerCommand(CustomerBeingModified.Id);
            await _mediator.Send(cmd);
            _cacheInvalidationService?.InvalidateAll("CustomerDeleted");
            await LoadCustomersAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to deactivate customer: {ex.Message}");
        }
        finally
        {
            // Whether the command succeeded or failed, the dialog closes and the target is
            // cleared.
            CancelDeactivate();
        }
    }

    [RelayCommand]
    private void CancelDeactivate()
    {
        IsDeactivateDialogOpen = false;
        CustomerBeingModified = null;
    }

    /// <summary>
    /// This is async void because it is assigned as an item callback. Every exception is caught
    /// in ReactivateCustomerAsync, so none escapes to the caller.
    /// </summary>
    private async void ReactivateCustomer(CustomerItemViewModel customer)
    {
        await ReactivateCustomerAsync(customer);
    }

    /// <summary>
    /// This path has no confirmation step, and it is shared by the row callback and the toolbar
    /// command.
    /// </summary>
    private async Task ReactivateCustomerAsync(CustomerItemViewModel customer)
    {
        try
        {
            var cmd = new ReactivateCustomerCommand(customer.Id);
            await _mediator.Send(cmd);
            _cacheInvalidationService?.InvalidateAll("CustomerSaved");
            await LoadCustomersAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to reactivate customer: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ReactivateSelectedCustomerAsync()
    {
        if (SelectedCustomer != null)
        {
            await ReactivateCustomerAsync(SelectedCustomer);
        }
    }

    private void ConfirmDeleteCustomer(CustomerItemViewModel customer)
    {
        CustomerBeingModified = customer;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void DeleteSelectedCustomer()
    {
        if (SelectedCustomer != null)
        {
            ConfirmDeleteCustomer(SelectedCustomer);
        }
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (CustomerBeingModified == null) return;

        try
        {
            var cmd = new DeleteCustomerCommand(CustomerBeingModified.Id);
            await _mediator.Send(cmd);
            _cacheInvalidationService?.InvalidateAll("CustomerDeleted");

            // CustomerBeingModified is still set at this point because CancelDelete only runs in
            // finally. That lets the deleted Id be compared with the one shown in the detail
            // panel.
            if (SelectedCustomer?.Id == CustomerBeingModified.Id)
            {
                CloseDetailPanel();
            }
            await LoadCustomersAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete customer: {ex.Message}");
        }
        finally
        {
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        CustomerBeingModified = null;
    }

    /// <summary>
    /// These are display labels only, and nothing in this class maps them to CustomerSort values.
    /// </summary>
    public static IReadOnlyList<string> SortOptions { get; } = new[] { "Name", "Last Invoice", "Outstanding Balance" };
}
