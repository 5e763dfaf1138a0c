/*
 * Declares the filter and sort choices and the state of a list screen for services. That state
 * covers flat and grouped item collections, counters, search text, the filter and sort selections,
 * detail panel visibility, the current selection, and command slots. Hand-written properties
 * notify through SetProperty, and fields marked ObservableProperty get generated notifying
 * properties. The members declared here hold state only and compute nothing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Services;

public enum ServiceFilter
{
    Active,
    Inactive,
    All
}

public enum ServiceSort
{
    Name,
    CodeAsc,
    Rate,
    Category,
    DateUpdated
}

public partial class ServicesViewModel : ObservableObject
{
    /// <summary>
    /// These labels follow the declaration order of ServiceSort. A selected index maps to the enum
    /// member only while both orders stay aligned.
    /// </summary>
    public static IReadOnlyList<string> SortOptions { get; } =
    [
        "Name (A-Z)",
        "Code (Asc)",
        "Rate (Low-High)",
        "Category",
        "Date Updated"
    ];

    // ========================================================================
    // Observable Properties
    // ========================================================================

    private bool _isDetailPanelVisible;
    public bool IsDetailPanelVisible
    {
        get => _isDetailPanelVisible;
        // SetProperty raises a change notification only when the value differs from the current
        // one.
        set => SetProperty(ref _isDetailPanelVisible, value);
    }

    [ObservableProperty]
    private int _activeServices;

    [ObservableProperty]
    private int _totalUsage;

    /// <summary>
    /// The list starts filtered to active services.
    /// </summary>
    private ServiceFilter _filter = ServiceFilter.Active;
    public ServiceFilter Filter
    {
        get => _filter;
        set => SetProperty(ref _filter, value);
    }

    private bool _showGrouped;
    public bool ShowGrouped
    {
        get => _showGrouped;
        set => SetProperty(ref _showGrouped, value);
    }

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    private ServiceSort _sort = ServiceSort.Name;
    public ServiceSort Sort
    {
        get => _sort;
        set => SetProperty(ref _sort, value);
    }

    public IAsyncRelayCommand? LoadServicesCommand { get; }

    private bool _showEmptyState;
    /// <summary>
    /// The private setter means only this class can decide when the empty state shows.
    /// </summary>
    public bool ShowEmptyState
    {
        get => _showEmptyState;
        private set => SetProperty(ref _showEmptyState, value);
    }

    private bool _hasServices;
    public bool HasServices
    {
        get => _hasServices;
        // Like ShowEmptyState, this flag can be written only from inside the class.
        private set => SetProperty(ref _hasServices, value);
    }

    public IRelayCommand? CreateServiceCommand { get; }

    [ObservableProperty]
    private int _totalServices;

    [ObservableProperty]
    private int _inactiveServices;

    public ObservableCollection<ServiceGroupViewModel> ServiceGroups { get; } = [];

    public ObservableCollection<ServiceItemViewModel> Services { get; } = [];

    [ObservableProperty]
    private ServiceItemViewModel? _selectedService;

    public IRelayCommand? CloseDetailPanelCommand { get; }

    public IRelayCommand? EditSelectedServiceCommand { get; }
}

public class ServiceGroupViewModel : ObservableObject
{
    public string? Name { get; }

    public ObservableCollection<ServiceItemViewModel> Services { get; } = [];
}

public partial class ServiceItemViewModel : ObservableObject
{
    /// <summary>
    /// IsSelected is the only item member that can change after creation; every other property is
    /// get-only.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public string? Icon { get; }

    public string? Name { get; }

    public string? Code { get; }

    public bool IsActive { get; }

    public string? Description { get; }

    public string? FormattedRate { get; }

    public string? CategoryName { get; }

    public string? CategoryDisplay { get; }

    public string? UsageDisplay { get; }

    public string? RateTypeDisplayName { get; }
}
