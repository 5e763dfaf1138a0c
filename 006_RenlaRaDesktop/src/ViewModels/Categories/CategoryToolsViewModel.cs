using System.Diagnostics.CodeAnalysis;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetCategoryIdsInUse;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// ViewModel for the Category & Payee Tools dialog.
/// Contains tabbed interface for Payee Consistency and Batch Reassign operations.
/// </summary>
public partial class CategoryToolsViewModel : ViewModelBase
{
    // UsageType filter options for category filter
    public string[] UsageFilterOptions { get; } = new[] { "All", "Personal", "Business", "Not Set" };

    private readonly IMediator _mediator;
    private List<CategoryOptionItem> _allCategoryOptions = new();
    private HashSet<Guid> _categoryIdsInUse = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPayeeConsistencyTabActive))]
    [NotifyPropertyChangedFor(nameof(IsBatchReassignTabActive))]

    /// <summary>
    /// Tab index: 0 = Payee Consistency, 1 = Batch Reassign.
    /// </summary>
    private int _selectedTabIndex;

    /// <summary>
    /// Indicates whether the Payee Consistency tab is active.
    /// </summary>
    public bool IsPayeeConsistencyTabActive => SelectedTabIndex == 0;

    /// <summary>
    /// Indicates whether the Batch Reassign tab is active.
    /// </summary>
    public bool IsBatchReassignTabActive => SelectedTabIndex == 1;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private int _selectedUsageFilter;

    /// <summary>
    /// Called when the usage filter selection changes.
    /// </summary>
    partial void OnSelectedUsageFilterChanged(int value)
    {
        // The filter must be applied before the batch tab re-initializes, so the tab rebuilds from
        // the newly filtered option lists.
        ApplyUsageFilter();
        BatchReassignTab.Initialize();
    }

    /// <summary>
    /// View model for the Payee Consistency reporting tab.
    /// </summary>
    public PayeeConsistencyTabViewModel PayeeConsistencyTab { get; }

    /// <summary>
    /// View model for the Batch Reassign tab.
    /// </summary>
    public BatchReassignTabViewModel BatchReassignTab { get; }

    /// <summary>
    /// Action to close the dialog.
    /// </summary>
    public Action? OnClose { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryToolsViewModel"/> class.
    /// </summary>
    public CategoryToolsViewModel(IMediator mediator, BatchUndoService undoService)
    {
        _mediator = mediator;
        PayeeConsistencyTab = new PayeeConsistencyTabViewModel(mediator, undoService);
        BatchReassignTab = new BatchReassignTabViewModel(mediator, undoService);
    }

    /// <summary>
    /// Parameterless constructor for Avalonia design-time tooling (XAML previewer).
    /// </summary>
    public CategoryToolsViewModel()
    {
        // Null-forgiving only for the previewer; InitializeAsync checks for null before using it.
        _mediator = null!;
        PayeeConsistencyTab = new PayeeConsistencyTabViewModel();
        BatchReassignTab = new BatchReassignTabViewModel();
    }

    /// <summary>
    /// Initializes the dialog by loading category options and report data.
    /// </summary>
    public async Task InitializeAsync()
    {
        // The design-time constructor leaves the mediator null, so nothing is loaded in the
        // previewer.
        if (_mediator is null) return; // Design-time guard
        IsLoading = true;

        try
        {
            // Load ALL categories for filtering
            var allCategories = await _mediator.Send(new GetCategoryTreeQuery());
            var categoryOptions = new List<CategoryOptionItem>();
            foreach (var item in allCategories)
            {
                AddCategoryOptions(item, "", categoryOptions);
            }
            // Replaced only after the whole tree is flattened, so a failure part-way leaves the
            // earlier options in place.
            _allCategoryOptions = categoryOptions;

            // Load category IDs in use
            var inUseIds = await _mediator.Send(new GetCategoryIdsInUseQuery());
            // Must be stored before ApplyUsageFilter runs, otherwise the in-use list would be
            // built from the previous load's ids.
            _categoryIdsInUse = inUseIds;

            // Apply the current usage filter (All is default)
            ApplyUsageFilter();

            // Initialize batch reassign and load report
            BatchReassignTab.Initialize();
            // Loaded last so the report runs after the category options have been pushed to its
            // tab.
            await PayeeConsistencyTab.LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "initialize category tools");
            // A failed load closes the dialog instead of leaving it open with partial data.
            OnClose?.Invoke();
        }
        finally
        {
            // Cleared in finally so the loading state ends even when an error closes the dialog.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Applies the usage filter to the category lists.
    /// </summary>
    private void ApplyUsageFilter()
    {
        // An out-of-range index, such as -1 when nothing is selected, falls back to "All" rather
        // than throwing.
        var filterName = SelectedUsageFilter >= 0 && SelectedUsageFilter < UsageFilterOptions.Length
            ? UsageFilterOptions[SelectedUsageFilter]
            : "All";

        // Filter by UsageType
        var filteredByUsage = filterName == "All"
            ? _allCategoryOptions
            : _allCategoryOptions.Where(c => c.UsageType == filterName).ToList();

        // Further filter by in-use status
        var filteredByInUse = filteredByUsage.Where(c => _categoryIdsInUse.Contains(c.Id)).ToList();

        // Update both lists
        PayeeConsistencyTab.SetCategoryOptions(filteredByUsage);
        // Both tabs get the usage-filtered list; only the batch tab also gets the subset
        // restricted to categories currently in use.
        BatchReassignTab.SetCategoryOptions(filteredByUsage);
        BatchReassignTab.SetInUseCategoryOptions(filteredByInUse);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Refresh reruns the full load, rebuilding the tree, the in-use ids and the report.
        await InitializeAsync();
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }

    /// <summary>
    /// Recursively adds a category and its children as options with a path-style name.
    /// </summary>
    private static void AddCategoryOptions(CategoryTreeItemDto item, string prefix, List<CategoryOptionItem> options)
    {
        // Builds a breadcrumb path from the root, e.g. "Home" with child "Utilities" becomes "Home
        // > Utilities"; the full path is passed down so each level extends it.
        var displayName = string.IsNullOrEmpty(prefix) ? item.Name : prefix + " > " + item.Name;
        options.Add(new CategoryOptionItem
        {
            Id = item.Id,
            Name = displayName,
            Icon = item.Icon,
            UsageType = item.UsageType == "Either" ? "Not Set" : item.UsageType
        });

        foreach (var child in item.Children)
        {
            AddCategoryOptions(child, displayName, options);
        }
    }
}
