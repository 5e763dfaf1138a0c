/*
 * Drives a services management screen. It loads service list items and summary counts through
 * MediatR queries and keeps the full result in memory. From that result it rebuilds a flat list
 * and rate-type groups whenever the filter, sort or grouping changes. Each item view model gets
 * callbacks into this class, so row actions and the matching "selected service" commands take the
 * same path. Deactivate and delete are two-step: ServiceBeingModified holds the target while a
 * confirmation dialog is open, and the confirm command sends the request, reloads and then clears
 * both. Every write calls the optional cache invalidation service, and an All-type invalidation
 * sets a flag that the next navigation or cache restore consumes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Commands.CreateService;
using RenlaRa.Application.Services.Commands.UpdateService;
using RenlaRa.Application.Services.Commands.DeleteService;
using RenlaRa.Application.Services.Commands.ReactivateService;
using RenlaRa.Application.Services.Commands.DuplicateService;
using RenlaRa.Application.Services.Commands.DeactivateService;
using RenlaRa.Application.Services.Queries.GetServices;
using RenlaRa.Application.Services.Queries.GetServiceSummary;
using RenlaRa.Application.Services.Queries.SearchServices;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Services;

namespace RenlaRa.Desktop.ViewModels.Services
{
    public partial class ServicesViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
    {
        /// <summary>
        /// Sends every query and command, and is also handed to each editor dialog it creates.
        /// </summary>
        private readonly IMediator _mediator;
        /// <summary>
        /// Optional, so every use goes through a null-conditional call; when it is null, no
        /// invalidation events arrive and none are sent.
        /// </summary>
        private readonly ICacheInvalidationService? _cacheInvalidationService;
        /// <summary>
        /// Set only by an All-type invalidation and cleared by OnNavigatedTo or
        /// OnRestoredFromCache.
        /// </summary>
        private bool _needsReload;
        
        /// <summary>
        /// The item whose IsSelected flag this class turned on; SelectService clears the previous
        /// item's flag before setting a new one.
        /// </summary>
        [ObservableProperty]
        private ServiceItemViewModel? _selectedService;

        /// <summary>
        /// Changing it triggers a full reload through OnFilterChanged, since the load query's
        /// inactive flags depend on it.
        /// </summary>
        [ObservableProperty]
        private ServiceFilter _filter;

        /// <summary>
        /// Changing it only re-sorts the list already in memory, through OnSortChanged, with no new
        /// query.
        /// </summary>
        [ObservableProperty]
        private ServiceSort _sort;

        /// <summary>
        /// This flag and the two dialog flags below make up ShouldCache, so the instance is cached
        /// while any dialog is open.
        /// </summary>
        [ObservableProperty]
        private bool _isDialogOpen;

        [ObservableProperty]
        private bool _isDeleteDialogOpen;

        [ObservableProperty]
        private bool _isDeactivateDialogOpen;

        /// <summary>
        /// Target of the open editor, deactivate or delete dialog; each close path sets it back to
        /// null.
        /// </summary>
        [ObservableProperty]
        private ServiceItemViewModel? _serviceBeingModified;

        /// <summary>
        /// Read only when SearchAsync runs; typing alone starts no search.
        /// </summary>
        [ObservableProperty]
        private string _searchText = string.Empty;

        /// <summary>
        /// Null while no editor is open; create and edit each build a fresh instance.
        /// </summary>
        [ObservableProperty]
        private ServiceEditorDialogViewModel? _dialogViewModel;

        [ObservableProperty]
        private bool _isDetailPanelVisible;

        /// <summary>
        /// Defaults to true; when false, ServiceGroups stays empty and only the flat list is
        /// filled.
        /// </summary>
        [ObservableProperty]
        private bool _showGrouped = true;

        /// <summary>
        /// This and the next three counts come from the summary query, so filtering, sorting and
        /// searching leave them unchanged.
        /// </summary>
        [ObservableProperty]
        private int _totalServices;

        [ObservableProperty]
        private int _activeServices;

        [ObservableProperty]
        private int _inactiveServices;

        [ObservableProperty]
        private int _totalUsage;

        /// <summary>
        /// Computed from the flat list with no automatic notification; ApplyFilterAndSort raises
        /// its change after each rebuild.
        /// </summary>
        public bool HasServices => Services.Count > 0;

        /// <summary>
        /// Also reads IsLoading, but its change is raised only from ApplyFilterAndSort.
        /// </summary>
        public bool ShowEmptyState => !HasServices && !IsLoading;

        // Store all services for local search/filter/sort
        private List<ServiceListItemDto> _allServices = new();
        
        /// <summary>
        /// Cleared and rebuilt on every ApplyFilterAndSort.
        /// </summary>
        public ObservableCollection<ServiceGroupViewModel> ServiceGroups { get; } = new();
        public ObservableCollection<ServiceItemViewModel> Services { get; } = new();

        /// <summary>
        /// Static display labels for the sort choices, shared by every instance.
        /// </summary>
        public static IReadOnlyList<string> SortOptions { get; } = new[]
        {
            "Name",
            "Rate",
            "Usage Count",
            "Rate Type"
        };

        public ServicesViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
        {
            _mediator = mediator;
            _cacheInvalidationService = cacheInvalidationService;
            
            // Subscribe to cache invalidation events
            if (_cacheInvalidationService != null)
            {
                // Events arriving while the screen is not shown only set a flag, because the
                // handler does no loading itself.
                _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
            }
        }
        
        private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
        {
            // Other cache types are ignored.
            if (e.CacheType == CacheType.All)
            {
                _needsReload = true;
            }
        }

        public void OnNavigatedTo(object? parameter)
        {
            // OnNavigatedTo reloads whether or not the flag is set; the flag only decides whether
            // the dirty state is cleared first.
            if (_needsReload)
            {
                _needsReload = false;
                _cacheInvalidationService?.ClearDirty(CacheType.All);
            }
            // Not awaited; LoadServicesAsync catches its own exceptions and reports them through
            // SetError.
            _ = LoadServicesAsync();
        }

        public void OnNavigatedFrom()
        {
        }

        // ICacheableViewModel implementation
        public bool ShouldCache => IsDialogOpen || IsDeleteDialogOpen || IsDeactivateDialogOpen;

        /// <summary>
        /// Unlike OnNavigatedTo, a restored instance reloads only when an All invalidation arrived
        /// while it was away.
        /// </summary>
        public void OnRestoredFromCache()
        {
            if (_needsReload)
            {
                _needsReload = false;
                _ = LoadServicesAsync();
            }

            // Trigger UI refresh for dialogs
            OnPropertyChanged(nameof(DialogViewModel));
            // The dialog state lives in the cached instance, so these notifications make a
            // reattached view pick it up again.
            OnPropertyChanged(nameof(IsDialogOpen));
            OnPropertyChanged(nameof(IsDeleteDialogOpen));
            OnPropertyChanged(nameof(IsDeactivateDialogOpen));
        }

        /// <summary>
        /// The toolkit generates LoadServicesCommand from this method.
        /// </summary>
        [RelayCommand]
        private async Task LoadServicesAsync()
        {
            IsLoading = true;
            ClearError();

            try
            {
                // Always load all services first for local filtering/searching
                var query = new GetServicesQuery(
                    IncludeInactive: Filter == ServiceFilter.All || Filter == ServiceFilter.Inactive,
                    ActiveOnly: Filter == ServiceFilter.Active);
                // Filter chooses the query flags: All and Inactive include inactive services, and
                // Active asks for active ones only. ApplyFilterAndSort then narrows locally, so
                // Inactive loads everything and keeps items with IsActive false.
                _allServices = (await _mediator.Send(query)).ToList();

                // Load summary for stats
                var summaryQuery = new GetServiceSummaryQuery();
                // Runs after the list has been stored; if it throws, _allServices already holds
                // the new list, but the visible lists are not rebuilt in this call.
                var summary = await _mediator.Send(summaryQuery);
                TotalServices = summary.TotalServices;
                ActiveServices = summary.ActiveServices;
                InactiveServices = summary.InactiveServices;
                TotalUsage = summary.TotalUsage;

                ApplyFilterAndSort();
            }
            catch (Exception ex)
            {
                SetError($"Failed to load services: {ex.Message}");
            }
            finally
            {
                // Runs after both success and failure, so the loading state never sticks.
                IsLoading = false;
            }
        }

        [RelayCommand]
        private async Task SearchAsync()
        {
            // Blank or whitespace-only text falls back to a full load, which also refreshes the
            // summary counts.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                await LoadServicesAsync();
                return;
            }

            IsLoading = true;
            ClearError();

            try
            {
                // Only an Active filter is passed to the search query; Inactive narrowing happens
                // afterwards in ApplyFilterAndSort, and the summary counts are not refreshed.
                var query = new SearchServicesQuery(SearchText, Filter == ServiceFilter.Active);
                _allServices = (await _mediator.Send(query)).ToList();
                ApplyFilterAndSort();
            }
            catch (Exception ex)
            {
                SetError($"Failed to search services: {ex.Message}");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Works only on _allServices in memory and sends no queries.
        /// </summary>
        private void ApplyFilterAndSort()
        {
            // Sorting ties break by Name, so a Rate sort of A at 50, B at 80 and C at 50 gives B,
            // A, C.
            var filtered = _allServices.AsEnumerable();

            // Apply filter
            filtered = Filter switch
            {
                ServiceFilter.Active => filtered.Where(s => s.IsActive),
                ServiceFilter.Inactive => filtered.Where(s => !s.IsActive),
                _ => filtered
            };

            // Apply sort
            filtered = Sort switch
            {
                ServiceSort.Rate => filtered.OrderByDescending(s => s.DefaultRate).ThenBy(s => s.Name),
                ServiceSort.UsageCount => filtered.OrderByDescending(s => s.UsageCount).ThenBy(s => s.Name),
                ServiceSort.RateType => filtered.OrderBy(s => s.RateType).ThenBy(s => s.Name),
                _ => filtered.OrderBy(s => s.Name)
            };

            // Materialized once, so the flat list and all groups share the same filtered, sorted
            // sequence.
            var filteredList = filtered.ToList();

            // Update the flat list
            Services.Clear();
            // Builds new item view models on every rebuild instead of reusing the previous
            // instances.
            foreach (var dto in filteredList)
            {
                var itemVm = CreateItemViewModel(dto);
                Services.Add(itemVm);
            }

            // Update the grouped list
            ServiceGroups.Clear();
            // Groups follow the fixed order Hourly, Fixed, PerUnit whatever the sort; services
            // with any other rate type appear only in the flat list.
            if (ShowGrouped)
            {
                // Group by rate type
                var hourlyServices = filteredList.Where(s => s.RateType == RateType.Hourly).ToList();
                var fixedPriceServices = filteredList.Where(s => s.RateType == RateType.Fixed).ToList();
                var perUnitServices = filteredList.Where(s => s.RateType == RateType.PerUnit).ToList();

                // Empty groups are left out, so the count of groups varies from zero to three.
                if (hourlyServices.Count > 0)
                {
                    ServiceGroups.Add(new ServiceGroupViewModel("Hourly Services", hourlyServices, CreateItemViewModel));
                }
                if (fixedPriceServices.Count > 0)
                {
                    ServiceGroups.Add(new ServiceGroupViewModel("Fixed Price Services", fixedPriceServices, CreateItemViewModel));
                }
                if (perUnitServices.Count > 0)
                {
                    ServiceGroups.Add(new ServiceGroupViewModel("Per Unit", perUnitServices, CreateItemViewModel));
                }
            }

            // HasServices and ShowEmptyState are computed, so their changes must be raised by hand
            // after Services changes.
            OnPropertyChanged(nameof(HasServices));
            OnPropertyChanged(nameof(ShowEmptyState));
        }

        /// <summary>
        /// Points every row action at this class's handlers, so a row action and the matching
        /// selected-service command take the same path.
        /// </summary>
        private ServiceItemViewModel CreateItemViewModel(ServiceListItemDto dto)
        {
            var vm = new ServiceItemViewModel(dto);
            
            vm.OnSelected = SelectService;
            vm.OnEditRequested = EditService;
            vm.OnDuplicateRequested = DuplicateService;
            vm.OnDeactivateRequested = ConfirmDeactivateService;
            vm.OnReactivateRequested = ReactivateService;
            vm.OnDeleteRequested = ConfirmDeleteService;

            return vm;
        }

        /// <summary>
        /// Moves the IsSelected flag from the old item to the new one and opens the detail panel.
        /// </summary>
        private void SelectService(ServiceItemViewModel service)
        {
            if (SelectedService != null)
            {
                SelectedService.IsSelected = false;
            }

            service.IsSelected = true;
            SelectedService = service;
            IsDetailPanelVisible = true;
        }

        /// <summary>
        /// Clears the flag on the selected item before dropping it, so no item stays marked after
        /// the panel closes.
        /// </summary>
        [RelayCommand]
        private void CloseDetailPanel()
        {
            if (SelectedService != null)
            {
                SelectedService.IsSelected = false;
            }
            SelectedService = null;
            IsDetailPanelVisible = false;
        }

        /// <summary>
        /// Leaves ServiceBeingModified unset, so a null target marks the editor as a create.
        /// </summary>
        [RelayCommand]
        private void CreateService()
        {
            DialogViewModel = new ServiceEditorDialogViewModel(_mediator)
            {
                OnSaved = OnServiceSaved,
                OnCancelled = CloseDialog
            };
            IsDialogOpen = true;
        }

        /// <summary>
        /// Sets the target first, then builds a fresh editor, loads the service by Id into it and
        /// opens it.
        /// </summary>
        private void EditService(ServiceItemViewModel service)
        {
            ServiceBeingModified = service;
            DialogViewModel = new ServiceEditorDialogViewModel(_mediator)
            {
                OnSaved = OnServiceSaved,
                OnCancelled = CloseDialog
            };
            DialogViewModel.LoadForEdit(service.Id);
            IsDialogOpen = true;
        }

        [RelayCommand]
        private void EditSelectedService()
        {
            if (SelectedService != null)
            {
                EditService(SelectedService);
            }
        }

        /// <summary>
        /// Runs as async void from item callbacks; any exception from the send or the reload is
        /// caught here and shown through SetError.
        /// </summary>
        private async void DuplicateService(ServiceItemViewModel service)
        {
            try
            {
                var request = new DuplicateServiceRequest
                {
                    SourceServiceId = service.Id
                };
                var command = new DuplicateServiceCommand(request);
                await _mediator.Send(command);
                // Invalidates before reloading, so listeners are told before this view refreshes.
                _cacheInvalidationService?.InvalidateAll("ServiceSaved");
                await LoadServicesAsync();
            }
            catch (Exception ex)
            {
                SetError($"Failed to duplicate service: {ex.Message}");
            }
        }

        [RelayCommand]
        private void DuplicateSelectedService()
        {
            if (SelectedService != null)
            {
                DuplicateService(SelectedService);
            }
        }

        /// <summary>
        /// Editor callback: it invalidates, closes the dialog so DialogViewModel is null, then
        /// reloads without awaiting.
        /// </summary>
        private void OnServiceSaved()
        {
            _cacheInvalidationService?.InvalidateAll("ServiceSaved");
            CloseDialog();
            _ = LoadServicesAsync(); // Explicit fire-and-forget
        }

        /// <summary>
        /// Resets all three editor fields; it is shared by save and cancel.
        /// </summary>
        private void CloseDialog()
        {
            IsDialogOpen = false;
            DialogViewModel = null;
            ServiceBeingModified = null;
        }

        /// <summary>
        /// Only records the target and opens the confirmation; the command is sent later by
        /// ConfirmDeactivateAsync.
        /// </summary>
        private void ConfirmDeactivateService(ServiceItemViewModel service)
        {
            ServiceBeingModified = service;
            IsDeactivateDialogOpen = true;
        }

        [RelayCommand]
        private void DeactivateSelectedService()
        {
            if (SelectedService != null)
            {
                ConfirmDeactivateService(SelectedService);
            }
        }

        [RelayCommand]
        private async Task ConfirmDeactivateAsync()
        {
            // Does nothing when no target was recorded, such as after the dialog was cancelled.
            if (ServiceBeingModified == null) return;

            try
            {
                var command = new DeactivateServiceCommand(ServiceBeingModified.Id);
                await _mediator.Send(command);
                _cacheInvalidationService?.InvalidateAll("ServiceDeleted");
                await LoadServicesAsync();
            }
            catch (Exception ex)
            {
                SetError($"Failed to deactivate service: {ex.Message}");
            }
            finally
            {
                // Closes the dialog and clears the target after both success and failure, so an
                // error shows with the dialog already closed.
                CancelDeactivate();
            }
        }

        [RelayCommand]
        private void CancelDeactivate()
        {
            IsDeactivateDialogOpen = false;
            ServiceBeingModified = null;
        }

        /// <summary>
        /// Sends the reactivation straight away, with no confirmation step.
        /// </summary>
        private async void ReactivateService(ServiceItemViewModel service)
        {
            try
            {
                var command = new ReactivateServiceCommand(service.Id);
                await _mediator.Send(command);
                _cacheInvalidationService?.InvalidateAll("ServiceSaved");
                await LoadServicesAsync();
            }
            catch (Exception ex)
            {
                SetError($"Failed to reactivate service: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns a completed task at once, while the reactivation carries on inside the async
        /// void call.
        /// </summary>
        [RelayCommand]
        private Task ReactivateSelectedServiceAsync()
        {
            if (SelectedService != null)
            {
                ReactivateService(SelectedService);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Mirrors ConfirmDeactivateService, but for the delete dialog.
        /// </summary>
        private void ConfirmDeleteService(ServiceItemViewModel service)
        {
            ServiceBeingModified = service;
            IsDeleteDialogOpen = true;
        }

        [RelayCommand]
        private void DeleteSelectedService()
        {
            if (SelectedService != null)
            {
                ConfirmDeleteService(SelectedService);
            }
        }

        [RelayCommand]
        private async Task ConfirmDeleteAsync()
        {
            if (ServiceBeingModified == null) return;

            try
            {
                var command = new DeleteServiceCommand(ServiceBeingModified.Id);
                await _mediator.Send(command);
                _cacheInvalidationService?.InvalidateAll("ServiceDeleted");
                
                // Compares by Id because reloads replace item instances; the detail panel is
                // closed before the reload rebuilds the lists.
                if (SelectedService?.Id == ServiceBeingModified.Id)
                {
                    CloseDetailPanel();
                }
                
                await LoadServicesAsync();
            }
            catch (Exception ex)
            {
                SetError($"Failed to delete service: {ex.Message}");
            }
            finally
            {
                // Always closes the delete dialog and clears the target, whatever the outcome.
                CancelDelete();
            }
        }

        [RelayCommand]
        private void CancelDelete()
        {
            IsDeleteDialogOpen = false;
            ServiceBeingModified = null;
        }

        /// <summary>
        /// Toolkit hook called after Filter changes; a reload is needed because Filter changes the
        /// query flags.
        /// </summary>
        partial void OnFilterChanged(ServiceFilter value)
        {
            _ = LoadServicesAsync(); // Explicit fire-and-forget
        }

        /// <summary>
        /// Re-sorts in memory only; sorting needs no query.
        /// </summary>
        partial void OnSortChanged(ServiceSort value)
        {
            ApplyFilterAndSort();
        }

        partial void OnSearchTextChanged(string value)
        {
        }

        /// <summary>
        /// Rebuilds the lists so ServiceGroups is filled or emptied to match the new setting.
        /// </summary>
        partial void OnShowGroupedChanged(bool value)
        {
            // Reapply filter and sort to show/hide grouped panel vs flat list
            ApplyFilterAndSort();
        }
    }
}
