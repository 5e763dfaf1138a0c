/*
 * Supplies the data for a service picker through MediatR: a lookup query fills the recent and full
 * lists of active services, and a search query fills a filtered list while search text is present.
 * Typing runs a search without awaiting it, and a check on the search text keeps stale results
 * from replacing newer ones. The Has and Show properties are computed from collection counts and
 * SearchText, so the code raises their change notifications by hand after each load or text
 * change. Every picker item routes its selection back here and on to the single OnServiceSelected
 * callback, so the host learns which service was picked.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Queries.GetServiceLookup;
using RenlaRa.Application.Services.Queries.SearchServices;

namespace RenlaRa.Desktop.ViewModels.Services;

public partial class ServicePickerViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private string _searchText = string.Empty;

    public ObservableCollection<ServicePickerItemViewModel> RecentServices { get; } = new();
    public ObservableCollection<ServicePickerItemViewModel> AllServices { get; } = new();
    public ObservableCollection<ServicePickerItemViewModel> FilteredServices { get; } = new();

    public ServicePickerViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Clears any earlier error so a retry does not keep showing an old failure message.
        IsLoading = true;
        ClearError();

        try
        {
            // Asks for active services only, with up to five recently used ones listed separately
            // from the full list.
            var query = new GetServiceLookupQuery(
                ActiveOnly: true,
                IncludeRecentlyUsed: true,
                RecentCount: 5);

            var result = await _mediator.Send(query);

            // The lists are cleared only after the query has returned, so if it fails the
            // previously loaded items stay on screen.
            RecentServices.Clear();
            foreach (var service in result.RecentServices)
            {
                RecentServices.Add(CreatePickerItem(service));
            }

            AllServices.Clear();
            foreach (var service in result.AllServices)
            {
                AllServices.Add(CreatePickerItem(service));
            }

            // These properties read collection counts, which do not raise their own change
            // notifications, so the view would not refresh them without these calls.
            OnPropertyChanged(nameof(HasRecentServices));
            OnPropertyChanged(nameof(HasServices));
            OnPropertyChanged(nameof(ShowRecentSection));
            OnPropertyChanged(nameof(ShowAllSection));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load services: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Started without being awaited from the search text handler, so overlapping searches can
    /// finish in any order; only a search whose text is still current fills FilteredServices.
    /// </summary>
    private async Task SearchAsync()
    {
        try
        {
            // Captures the text this search was started for, so the comparison after the await has
            // a fixed value to check against.
            var searchTerm = SearchText;
            var query = new SearchServicesQuery(
                SearchTerm: searchTerm,
                ActiveOnly: true
            );
            var results = await _mediator.Send(query);

            // If the user types "ab" and then "abc" and the "ab" results arrive last, the texts
            // differ here and those results are dropped.
            if (searchTerm != SearchText)
            {
                return;
            }

            FilteredServices.Clear();
            foreach (var service in results)
            {
                // Builds the same fields as CreatePickerItem, but from search results rather than
                // lookup DTOs.
                FilteredServices.Add(new ServicePickerItemViewModel
                {
                    Id = service.Id,
                    Name = service.Name,
                    DefaultRate = service.DefaultRate,
                    RateType = service.RateType,
                    FormattedRate = service.FormattedRate,
                    OnSelected = SelectService
                });
            }

            OnPropertyChanged(nameof(HasFilteredResults));
        }
        catch
        {
            // Silently fail for search
        }
    }

    private ServicePickerItemViewModel CreatePickerItem(ServiceLookupDto dto)
    {
        return new ServicePickerItemViewModel
        {
            Id = dto.Id,
            Name = dto.Name,
            DefaultRate = dto.DefaultRate,
            RateType = dto.RateType,
            FormattedRate = dto.FormattedRate,
            OnSelected = SelectService
        };
    }

    /// <summary>
    /// Every item from all three lists is given this method as its callback, so each selection ends
    /// at the single OnServiceSelected.
    /// </summary>
    private void SelectService(ServicePickerItemViewModel item)
    {
        OnServiceSelected?.Invoke(item);
    }

    [RelayCommand]
    private void CreateNew()
    {
        OnCreateNewRequested?.Invoke();
    }

    partial void OnSearchTextChanged(string value)
    {
        // Clearing the text empties the filtered list right away without running a query, and the
        // recent and full lists show again.
        if (string.IsNullOrWhiteSpace(value))
        {
            FilteredServices.Clear();
        }
        else
        {
            // Discards the task, so this handler returns without waiting and the next keystroke
            // can start another search while this one is still running.
            _ = SearchAsync();
        }

        OnPropertyChanged(nameof(ShowRecentSection));
        OnPropertyChanged(nameof(ShowAllSection));
        OnPropertyChanged(nameof(ShowFilteredSection));
    }

    public bool HasRecentServices => RecentServices.Count > 0;
    public bool HasServices => AllServices.Count > 0;
    public bool HasFilteredResults => FilteredServices.Count > 0;

    /// <summary>
    /// The recent and full sections hide while any non-whitespace search text is present.
    /// </summary>
    public bool ShowRecentSection => HasRecentServices && string.IsNullOrWhiteSpace(SearchText);
    public bool ShowAllSection => HasServices && string.IsNullOrWhiteSpace(SearchText);
    /// <summary>
    /// Shows whenever non-whitespace text is present, even while the filtered list is empty.
    /// </summary>
    public bool ShowFilteredSection => !string.IsNullOrWhiteSpace(SearchText);

    public Action<ServicePickerItemViewModel>? OnServiceSelected { get; set; }
    public Action? OnCreateNewRequested { get; set; }
}

/// <summary>
/// Simple item for service picker display.
/// </summary>
public partial class ServicePickerItemViewModel : ObservableObject
{
    /// <summary>
    /// Init-only values set once by the picker when it builds the item; only the OnSelected
    /// callback can be changed afterwards.
    /// </summary>
    public Guid Id {
        get;
        init;
    }

    public string Name {
        get;
        init;
    } = string.Empty;

    public decimal DefaultRate {
        get;
        init;
    }

    public RenlaRa.Domain.Services.RateType RateType {
        get;
        init;
    }

    public string FormattedRate {
        get;
        init;
    } = string.Empty;

    public Action<ServicePickerItemViewModel>? OnSelected { get; set; }

    [RelayCommand]
    private void Select()
    {
        OnSelected?.Invoke(this);
    }
}
