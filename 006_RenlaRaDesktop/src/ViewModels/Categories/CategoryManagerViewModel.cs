/*
 * Drives the category manager screen. It loads the category tree through MediatR and keeps three
 * views of it: the roots in Categories, every loaded node plus a virtual Uncategorized entry in a
 * flat list, and a projection in FilteredCategories built from the search text, three filters and
 * optional grouping by type. Tree items and dialog view models call back through delegates wired
 * in the constructor and in WireUpCallbacks. Each confirmed dialog sends a command, marks
 * categories dirty in the cache service, clears its open flag and reloads the whole tree. Cache
 * invalidation events only set a reload flag, which navigation and cache restore consume.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions;
using RenlaRa.Application.Categories.Commands.MergeCategories;
using RenlaRa.Application.Categories.Commands.MoveCategory;
using RenlaRa.Application.Categories.Commands.DeleteCategory;
using RenlaRa.Application.Categories.Commands.UpdateCategory;
using RenlaRa.Domain.Categorization;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// ViewModel for the category manager screen.
/// </summary>
public partial class CategoryManagerViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional: when absent, no invalidation events are received and every InvalidateCategories or
    /// ClearDirty call is skipped by the null-conditional operator.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set by OnCacheInvalidated and consumed by OnNavigatedTo and OnRestoredFromCache, so a cache
    /// event never reloads the tree by itself.
    /// </summary>
    private bool _needsReload;
    /// <summary>
    /// Holds the pending delay of the latest search keystroke; replacing it after cancelling the
    /// old one is what debounces filtering.
    /// </summary>
    private CancellationTokenSource? _searchDebounce;

    /// <summary>
    /// Changing the selection re-raises the derived Has/Can properties, so bindings to them follow
    /// the selected item.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedCategory))]
    [NotifyPropertyChangedFor(nameof(CanEditCategory))]
    [NotifyPropertyChangedFor(nameof(CanDeleteCategory))]
    [NotifyPropertyChangedFor(nameof(CanMergeCategory))]
    [NotifyPropertyChangedFor(nameof(CanMoveCategory))]
    private CategoryTreeItemViewModel? _selectedCategory;

    [ObservableProperty]
    private bool _isGroupedByType;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isEditorOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isMergeDialogOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isMoveDialogOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isCategoryToolsOpen;

    /// <summary>
    /// "All" is the neutral value of each filter, matching the first entry of the option lists near
    /// the end of the class; any other value counts as an active filter.
    /// </summary>
    public bool HasActiveFilters =>
        FilterUsageType != "All" || FilterScheduleC != "All" || FilterHidden != "All";

    /// <summary>
    /// ShouldCache reads this, so the screen is cached only while at least one of these five
    /// dialogs is open.
    /// </summary>
    public bool IsAnyDialogOpen =>
        IsEditorOpen || IsMergeDialogOpen || IsMoveDialogOpen || IsDeleteDialogOpen || IsCategoryToolsOpen;

    public CategoryEditorViewModel EditorViewModel { get; }

    public CategoryToolsViewModel CategoryToolsViewModel { get; }

    public bool HasSelectedCategory => SelectedCategory is not null;
    /// <summary>
    /// The virtual Uncategorized entry can be selected, but none of the edit, delete, merge or move
    /// actions apply to it.
    /// </summary>
    public bool CanEditCategory => SelectedCategory is not null && !SelectedCategory.IsUncategorized;
    public bool CanDeleteCategory => SelectedCategory is not null && !SelectedCategory.IsUncategorized;
    public bool CanMergeCategory => SelectedCategory is not null && !SelectedCategory.IsUncategorized;
    public bool CanMoveCategory => SelectedCategory is not null && !SelectedCategory.IsUncategorized;

    /// <summary>
    /// Excludes the virtual Uncategorized entry, so only real categories are counted.
    /// </summary>
    public int TotalCategoryCount => _allCategories.Count(c => !c.IsUncategorized);

    /// <summary>
    /// Reads the transaction count stored on the virtual entry; before the first load the list is
    /// empty and this yields 0.
    /// </summary>
    public int UncategorizedCount =>
        _allCategories.FirstOrDefault(c => c.IsUncategorized)?.TransactionCount ?? 0;

    /// <summary>
    /// All top-level categories (roots of the tree).
    /// </summary>
    public ObservableCollection<CategoryTreeItemViewModel> Categories { get; } = [];

    /// <summary>
    /// Flat list of all categories for easy access.
    /// </summary>
    private List<CategoryTreeItemViewModel> _allCategories = [];

    /// <summary>
    /// Filtered categories based on search and filter settings.
    /// </summary>
    public ObservableCollection<CategoryTreeItemViewModel> FilteredCategories { get; } = [];

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _filterUsageType = "All";

    [ObservableProperty]
    private string _filterScheduleC = "All";

    [ObservableProperty]
    private string _filterHidden = "All";

    /// <summary>
    /// ViewModel for the merge dialog.
    /// </summary>
    public MergeCategoryViewModel MergeViewModel { get; } = new();

    /// <summary>
    /// ViewModel for the move dialog.
    /// </summary>
    public MoveCategoryViewModel MoveViewModel { get; } = new();

    /// <summary>
    /// ViewModel for the delete dialog.
    /// </summary>
    public DeleteCategoryViewModel DeleteViewModel { get; } = new();

    public CategoryManagerViewModel(
        IMediator mediator,
        INotificationService notificationService,
        ILogger<CategoryManagerViewModel> logger,
        BatchUndoService undoService,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        // Dialog results flow back through these delegates: save, merge, move and delete run the
        // matching command handler below, while every cancel only clears its dialog's open flag.
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        NotificationService = notificationService;
        Logger = logger;
        EditorViewModel = new CategoryEditorViewModel();
        CategoryToolsViewModel = new CategoryToolsViewModel(mediator, undoService);

        EditorViewModel.OnSave = OnEditorSaveAsync;
        EditorViewModel.OnCancel = () => IsEditorOpen = false;

        MergeViewModel.OnMerge = OnMergeConfirmedAsync;
        MergeViewModel.OnCancel = () => IsMergeDialogOpen = false;

        MoveViewModel.OnMove = OnMoveConfirmedAsync;
        MoveViewModel.OnCancel = () => IsMoveDialogOpen = false;

        DeleteViewModel.OnDelete = OnDeleteConfirmedAsync;
        DeleteViewModel.OnCancel = () => IsDeleteDialogOpen = false;

        CategoryToolsViewModel.OnClose = OnCategoryToolsClosedAsync;

        // The subscription is made only when a cache service is supplied.
        if (_cacheInvalidationService is not null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Invalidation of other cache types is ignored; for these two, the next navigation or
        // cache restore acts on the flag.
        if (e.CacheType is CacheType.All or CacheType.Categories)
        {
            _needsReload = true;
        }
    }

    /// <summary>
    /// Parameterless constructor for XAML designer.
    /// </summary>
    public CategoryManagerViewModel()
    {
        // With a null mediator, LoadCategoriesAsync and OnInlineSaveAsync return at once, so the
        // designer instance never queries anything.
        _mediator = null!;
        EditorViewModel = new CategoryEditorViewModel();
        CategoryToolsViewModel = new CategoryToolsViewModel();
    }

    [RelayCommand]
    private void ExpandAll()
    {
        // Acts on the displayed roots, so with grouping on, the group headers are expanded as
        // well.
        SetExpanded(FilteredCategories, true);
    }

    [RelayCommand]
    private void CollapseAll()
    {
        SetExpanded(FilteredCategories, false);
    }

    [RelayCommand]
    private void InvertExpanded()
    {
        InvertExpanded(FilteredCategories);
    }

    /// <summary>
    /// Recurses through Children depth first, so every node below the given roots takes the same
    /// state.
    /// </summary>
    private static void SetExpanded(IEnumerable<CategoryTreeItemViewModel> categories, bool expanded)
    {
        foreach (var category in categories)
        {
            category.IsExpanded = expanded;
            SetExpanded(category.Children, expanded);
        }
    }

    /// <summary>
    /// Each node flips its own state, so mixed trees stay mixed: an expanded parent with a
    /// collapsed child becomes a collapsed parent with an expanded child.
    /// </summary>
    private static void InvertExpanded(IEnumerable<CategoryTreeItemViewModel> categories)
    {
        foreach (var category in categories)
        {
            category.IsExpanded = !category.IsExpanded;
            InvertExpanded(category.Children);
        }
    }

    [RelayCommand]
    public async Task LoadCategoriesAsync()
    {
        // Guards the designer constructor, which leaves the mediator null.
        if (_mediator is null) return;

        IsLoading = true;

        try
        {
            // All three collections are emptied before any await, so the view shows an empty tree
            // while loading, and the old item view models, along with the callbacks wired onto
            // them, are dropped.
            Categories.Clear();
            _allCategories.Clear();
            FilteredCategories.Clear();

            // Get category tree
            var categoryTree = await _mediator.Send(new GetCategoryTreeQuery(true));

            // Each root is mapped with its subtree, wired for callbacks, then added with all its
            // descendants to the flat list, so the flat list holds every loaded node.
            foreach (var dto in categoryTree)
            {
                var viewModel = MapToViewModel(dto);
                WireUpCallbacks(viewModel);
                Categories.Add(viewModel);
                _allCategories.Add(viewModel);

                // Add descendants to flat list
                foreach (var descendant in viewModel.GetAllDescendants())
                {
                    _allCategories.Add(descendant);
                }
            }

            // Fetch real uncategorized count and total
            var uncategorizedResult = await _mediator.Send(new GetUncategorizedTransactionsQuery(null, 1, 1));

            // Add "Uncategorized" virtual category
            var uncategorizedVm = new CategoryTreeItemViewModel
            {
                Name = "Uncategorized",
                Icon = "⚠️",
                Color = "#EF4444",
                IsUncategorized = true,
                TransactionCount = uncategorizedResult.TotalCount
            };
            Categories.Add(uncategorizedVm);
            _allCategories.Add(uncategorizedVm);

            // Initialize filtered list
            FilterCategories();

            // Notify counts
            OnPropertyChanged(nameof(TotalCategoryCount));
            // Both counts are computed from the flat list, which raises no change events, so they
            // must be raised by hand after loading.
            OnPropertyChanged(nameof(UncategorizedCount));
        }
        finally
        {
            // Runs even when a query throws; the exception itself is not caught here and reaches
            // the caller, such as a dialog handler's catch block.
            IsLoading = false;
        }
    }

    private CategoryTreeItemViewModel MapToViewModel(CategoryTreeItemDto dto)
    {
        // Fallback icon when the DTO carries none: a folder for categories with children and a tag
        // for leaves.
        var icon = dto.HasChildren ? "📂" : "🏷️";

        var viewModel = new CategoryTreeItemViewModel(dto.Id)
        {
            Name = dto.Name,
            Type = Enum.TryParse<CategoryType>(dto.Type, out var parsedType) ? parsedType : CategoryType.Expense,
            Icon = dto.Icon ?? icon,
            Color = dto.Color ?? "#3B82F6",
            IsHidden = dto.IsHidden,
            UsageType = dto.UsageType == "Either" ? "Not Set" : dto.UsageType,
            TaxCategoryId = dto.TaxCategoryId,
            DeductiblePercent = dto.DeductiblePercent,
            TransactionCount = dto.TransactionCount,
            ThisMonthAmount = dto.ThisMonth,
            LastMonthAmount = dto.LastMonth,
            ThisQuarterAmount = dto.ThisQuarter,
            LastQuarterAmount = dto.LastQuarter,
            Last30DaysAmount = dto.Last30Days,
            Last60DaysAmount = dto.Last60Days,
            Last90DaysAmount = dto.Last90Days,
            YearToDateAmount = dto.YearToDate,
            AllTimeAmount = dto.AllTime
        };

        // Map children recursively
        foreach (var childDto in dto.Children)
        {
            // Children are mapped depth first and attached with AddChild.
            var childVm = MapToViewModel(childDto);
            viewModel.AddChild(childVm);
        }

        return viewModel;
    }

    [RelayCommand]
    public async Task OnNavigatedToAsync()
    {
        // The command form always reloads and ignores the reload flag.
        await LoadCategoriesAsync();
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Reload if dirty or when re-navigating back
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Categories);
        }
        LoadCategoriesAsync();
    }

    public void OnNavigatedFrom() { }

    #region ICacheableViewModel Implementation

    public bool ShouldCache => IsAnyDialogOpen;

    public void OnRestoredFromCache()
    {
        // Unlike navigation, a restore from cache reloads only when an invalidation arrived while
        // the screen was cached.
        if (_needsReload)
        {
            _needsReload = false;
            LoadCategoriesAsync();
        }

        // Re-raises the dialog state so a view attached to the restored instance shows the same
        // open dialog, for example a half-filled editor.
        OnPropertyChanged(nameof(EditorViewModel));
        OnPropertyChanged(nameof(IsEditorOpen));
        OnPropertyChanged(nameof(IsMergeDialogOpen));
        OnPropertyChanged(nameof(IsMoveDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
        OnPropertyChanged(nameof(IsCategoryToolsOpen));
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    #endregion

    private void FilterCategories()
    {
        FilteredCategories.Clear();
        // Search and filters together decide which nodes are flagged as filtered out; grouping by
        // type only changes how the roots are arranged.
        var hasSearch = !string.IsNullOrWhiteSpace(SearchText);
        var hasFilters = HasActiveFilters;

        // No filtering needed — restore original tree structure
        if (!hasSearch && !hasFilters && !IsGroupedByType)
        {
            foreach (var category in _allCategories)
            {
                category.IsFilteredOut = false;
            }
            foreach (var root in Categories)
            {
                FilteredCategories.Add(root);
            }
            return;
        }

        var searchLower = hasSearch ? SearchText.ToLowerInvariant() : null;
        // Example: searching "foo" with a child "Food" under root "Living" matches only the child;
        // the loop below then adds both the child's and the root's Ids, so the path to each match
        // stays visible.
        var matchingCategories = _allCategories.Where(c => MatchesAllCriteria(c, searchLower)).ToList();
        var toShow = new HashSet<Guid>();

        foreach (var category in matchingCategories)
        {
            toShow.Add(category.Id);
            var parent = category.Parent;
            while (parent != null)
            {
                toShow.Add(parent.Id);
                parent = parent.Parent;
            }
        }

        // Walk the original hierarchy and set IsFilteredOut on every node
        // This preserves parent-child relationships for CategoryButton.Items
        if (hasSearch || hasFilters)
        {
            foreach (var category in _allCategories)
            {
                category.IsFilteredOut = !toShow.Contains(category.Id);
            }
        }
        else
        {
            // Grouping without search or filters reaches this branch, which clears every flag.
            foreach (var category in _allCategories)
            {
                category.IsFilteredOut = false;
            }
        }

        // Build filtered root list — keep original hierarchy intact
        var rootsToShow = hasSearch || hasFilters
            ? Categories.Where(c => ShouldShowInFilter(c, toShow)).ToList()
            : [.. Categories];

        if (IsGroupedByType)
        {
            BuildGroupedTree(rootsToShow);
        }
        else
        {
            foreach (var root in rootsToShow)
            {
                FilteredCategories.Add(root);
            }
        }
    }

    private void BuildGroupedTree(List<CategoryTreeItemViewModel> roots)
    {
        // Separate uncategorized from regular categories
        var regularRoots = roots.Where(c => !c.IsUncategorized).ToList();
        // The virtual Uncategorized entry is taken out of the type groups and appended after them.
        var uncategorizedRoot = roots.FirstOrDefault(c => c.IsUncategorized);

        // Group by type, ordered by enum value
        var groups = regularRoots
            .GroupBy(c => c.Type)
            .OrderBy(g => (int)g.Key);

        foreach (var group in groups)
        {
            var (icon, iconColor) = GetTypeIconAndColor(group.Key);

            // Synthetic header nodes are created on each filter pass and are never added to the
            // flat list, so the filters and dialogs never see them.
            var header = new CategoryTreeItemViewModel
            {
                Name = group.Key.ToDisplayString(),
                Icon = string.Empty,
                Color = string.Empty,
                Type = group.Key,
                IsExpanded = true,
                IsGroupHeader = true,
                IconSymbol = icon,
                IconColorKey = iconColor
            };

            foreach (var category in group)
            {
                // The header's Children collection is filled directly rather than through
                // AddChild.
                header.Children.Add(category);
            }

            FilteredCategories.Add(header);
        }

        if (uncategorizedRoot is not null)
        {
            FilteredCategories.Add(uncategorizedRoot);
        }
    }

    /// <summary>
    /// Returns a FluentIcons symbol and a resource key name for the header's icon color; types not
    /// listed get a tag symbol and a secondary text key.
    /// </summary>
    private static (Symbol icon, string iconColorKey) GetTypeIconAndColor(CategoryType type) => type switch
    {
        CategoryType.Income => (Symbol.CalendarMonth, "SemanticSuccessBrush"),
        CategoryType.Expense => (Symbol.ShoppingBag, "SemanticErrorBrush"),
        CategoryType.OtherIncome => (Symbol.CalendarMonth, "SemanticSuccessBrush"),
        CategoryType.OtherExpense => (Symbol.ShoppingBag, "SemanticWarningBrush"),
        CategoryType.Asset => (Symbol.Laptop, "SemanticInfoBrush"),
        CategoryType.CostOfGoodsSold => (Symbol.Cart, "AccentSecondaryBrush"),
        CategoryType.Liability => (Symbol.WalletCreditCard, "SemanticErrorBrush"),
        CategoryType.Transfer => (Symbol.ArrowSync, "AccentPrimaryBrush"),
        _ => (Symbol.Tag, "TextSecondaryBrush")
    };

    /// <summary>
    /// Returns true only when a category passes all active criteria; each unmatched criterion
    /// returns false at once.
    /// </summary>
    private bool MatchesAllCriteria(CategoryTreeItemViewModel category, string? searchLower)
    {
        // Search text filter
        if (searchLower != null && !category.Name.ToLowerInvariant().Contains(searchLower))
        {
            return false;
        }

        // UsageType filter
        if (FilterUsageType != "All" &&
            !string.Equals(category.UsageType, FilterUsageType, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // ScheduleC (IsTaxDeductible) filter
        if (FilterScheduleC == "Yes" && !category.IsTaxDeductible)
        {
            return false;
        }
        if (FilterScheduleC == "No" && category.IsTaxDeductible)
        {
            return false;
        }

        // Hidden filter
        if (FilterHidden == "Yes" && !category.IsHidden)
        {
            return false;
        }
        if (FilterHidden == "No" && category.IsHidden)
        {
            return false;
        }

        return true;
    }

    private bool ShouldShowInFilter(CategoryTreeItemViewModel category, HashSet<Guid> toShow)
    {
        // Because toShow already holds every ancestor of a match, this usually succeeds at the
        // root itself; the recursion covers descendants whose own Id is in toShow.
        if (toShow.Contains(category.Id))
        {
            return true;
        }

        // Check if any descendant matches
        return category.Children.Any(c => ShouldShowInFilter(c, toShow));
    }

    [RelayCommand]
    private void AddCategory()
    {
        // The parent list excludes the virtual entry, so it can never be chosen as a parent.
        EditorViewModel.Reset();
        EditorViewModel.LoadParentCategories(_allCategories.Where(c => !c.IsUncategorized));
        IsEditorOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanEditCategory))]
    private void EditCategory()
    {
        if (SelectedCategory is null) return;

        EditorViewModel.Reset();
        // The selected category's Id is passed along with the candidate parents.
        EditorViewModel.LoadParentCategories(_allCategories.Where(c => !c.IsUncategorized), SelectedCategory.Id);
        EditorViewModel.LoadCategory(SelectedCategory);
        IsEditorOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanMergeCategory))]
    private void MergeCategory()
    {
        if (SelectedCategory is null) return;

        // Merge targets are the real categories; the selected one is passed as the source.
        MergeViewModel.LoadTargets(_allCategories.Where(c => !c.IsUncategorized), SelectedCategory);
        IsMergeDialogOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanMoveCategory))]
    private void MoveCategory()
    {
        if (SelectedCategory is null) return;

        MoveViewModel.LoadParents(_allCategories.Where(c => !c.IsUncategorized), SelectedCategory);
        IsMoveDialogOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanDeleteCategory))]
    private void DeleteCategory()
    {
        if (SelectedCategory is null) return;

        // The delete dialog gets the category and the possible targets for reassigning its
        // transactions; OnDeleteConfirmedAsync turns the chosen option into a target Id.
        DeleteViewModel.Load(SelectedCategory, _allCategories.Where(c => !c.IsUncategorized));
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void ClearSearch() => SearchText = string.Empty;

    [RelayCommand]
    private void ClearFilters()
    {
        // Each assignment triggers its own change handler, so clearing all three filters runs
        // FilterCategories once per filter that actually changed.
        FilterUsageType = "All";
        FilterScheduleC = "All";
        FilterHidden = "All";
    }

    /// <summary>
    /// The first entry "All" is the neutral value tested by HasActiveFilters and
    /// MatchesAllCriteria.
    /// </summary>
    public static IReadOnlyList<string> UsageTypeFilterOptions { get; } = ["All", "Personal", "Business", "Not Set"];
    public static IReadOnlyList<string> YesNoFilterOptions { get; } = ["All", "Yes", "No"];

    partial void OnSearchTextChanged(string value)
    {
        // Cancelling the previous delay means only the last of several fast keystrokes filters:
        // typing "gas" quickly starts three delays, and only the one after "s" runs 300 ms later.
        _searchDebounce?.Cancel();
        _searchDebounce = new CancellationTokenSource();
        var token = _searchDebounce.Token;
        Task.Delay(300, token).ContinueWith(_ =>
        {
            if (!token.IsCancellationRequested)
            {
                // The continuation runs on a thread-pool thread, so filtering, which changes bound
                // collections, is posted to the UI thread.
                Dispatcher.UIThread.Post(FilterCategories);
            }
        }, TaskScheduler.Default);
    }
    /// <summary>
    /// Filter changes are applied at once, without debouncing, and HasActiveFilters is raised by
    /// hand because it is a computed property.
    /// </summary>
    partial void OnFilterUsageTypeChanged(string value) { OnPropertyChanged(nameof(HasActiveFilters)); FilterCategories(); }
    partial void OnFilterScheduleCChanged(string value) { OnPropertyChanged(nameof(HasActiveFilters)); FilterCategories(); }
    partial void OnFilterHiddenChanged(string value) { OnPropertyChanged(nameof(HasActiveFilters)); FilterCategories(); }
    partial void OnIsGroupedByTypeChanged(bool value) => FilterCategories();

    public void SelectCategory(CategoryTreeItemViewModel category)
    {
        // Reselecting the same item is a no-op, so its IsSelected flag is not toggled.
        if (SelectedCategory == category)
        {
            return;
        }

        if (SelectedCategory is not null)
        {
            // Only one item carries IsSelected at a time: the previous one is cleared before the
            // new one is marked.
            SelectedCategory.IsSelected = false;
        }

        SelectedCategory = category;
        category.IsSelected = true;
    }

    private async void OnEditorSaveAsync(CategoryEditorViewModel editor)
    {
        try
        {
            // Updates require both edit mode and a known Id; anything else takes the create
            // branch.
            if (editor.IsEditing && editor.CategoryId.HasValue)
            {
                // Update existing category
                var updateRequest = new UpdateCategoryRequest
                {
                    Name = editor.Name.Trim(),
                    Icon = editor.SelectedIcon,
                    Color = editor.SelectedColor,
                    UsageType = editor.IsBusiness ? CategoryUsageType.Business : CategoryUsageType.Personal,
                    IsHidden = editor.IsHidden,
                    DeductiblePercent = editor.DeductiblePercent
                };

                await _mediator.Send(new UpdateCategoryCommand(editor.CategoryId.Value, updateRequest));

                // Handle reparenting if changed
                var originalParentId = SelectedCategory?.Parent?.Id;
                // A parent entry with an empty name or a name containing "No Parent" counts as no
                // parent, so choosing it sends a null parent Id.
                Guid? newParentId = editor.SelectedParent?.Id is { } pid && !string.IsNullOrEmpty(editor.SelectedParent.Name) && !editor.SelectedParent.Name.Contains("No Parent") ? pid : null;

                // Example: a category under A switched to "No Parent" gives A versus null, so
                // MoveCategoryCommand is sent with a null parent; an unchanged parent sends no
                // move.
                if (originalParentId != newParentId)
                {
                    await _mediator.Send(new MoveCategoryCommand(editor.CategoryId.Value, newParentId));
                }
            }
            else
            {
                // Create new category

                // Handle null or non-existent parent selection (e.g., empty string or no parent)
                Guid? parentId = editor.SelectedParent?.Id is { } id && !string.IsNullOrEmpty(editor.SelectedParent.Name) && !editor.SelectedParent.Name.Contains("No Parent")
                    ? id
                    : null;

                var createRequest = new CreateCategoryRequest
                {
                    Name = editor.Name.Trim(),
                    ParentId = parentId,
                    Type = editor.Type,
                    UsageType = editor.IsBusiness ? CategoryUsageType.Business : CategoryUsageType.Either,
                    Icon = editor.SelectedIcon,
                    Color = editor.SelectedColor
                };

                await _mediator.Send(new CreateCategoryCommand(createRequest));
            }

            // These steps run only after every command succeeded; if one throws, the editor stays
            // open and HandleOperationError gets the exception.
            _cacheInvalidationService?.InvalidateCategories(editor.IsEditing ? "CategoryUpdated" : "CategoryCreated");
            IsEditorOpen = false;
            await LoadCategoriesAsync();
            ShowSuccess("Category saved successfully");
            LogInfo("Category saved: {CategoryName}", editor.Name);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "save category");
        }
    }

    private async void OnMergeConfirmedAsync(MergeCategoryViewModel merge)
    {
        // Without both a source and a target the dialog stays open and nothing is sent.
        if (merge.SourceCategory is null || merge.TargetCategory is null)
        {
            return;
        }

        try
        {
            await _mediator.Send(new MergeCategoriesCommand(
                merge.SourceCategory.Id,
                merge.TargetCategory.Id));

            _cacheInvalidationService?.InvalidateCategories("CategoriesMerged");
            IsMergeDialogOpen = false;
            await LoadCategoriesAsync();

            // Select the target category
            var target = _allCategories.FirstOrDefault(c => c.Id == merge.TargetCategory.Id);
            SelectedCategory = target;

            ShowSuccess("Categories merged successfully");
            LogInfo("Categories merged: {SourceId} -> {TargetId}",
                merge.SourceCategory.Id, merge.TargetCategory.Id);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "merge categories");
        }
    }

    private async void OnMoveConfirmedAsync(MoveCategoryViewModel move)
    {
        if (move.SourceCategory is null)
        {
            return;
        }

        try
        {
            // Get the target parent ID (null means move to root/ top level)
            Guid? newParentId = move.NewParent?.Id is { } pid && !string.IsNullOrEmpty(move.NewParent.Name) && !move.NewParent.Name.Contains("Top Level") ? pid : null;

            await _mediator.Send(new MoveCategoryCommand(
                move.SourceCategory.Id,
                newParentId));

            _cacheInvalidationService?.InvalidateCategories("CategoryMoved");
            IsMoveDialogOpen = false;
            await LoadCategoriesAsync();

            ShowSuccess("Category moved successfully");
            LogInfo("Category moved: {CategoryId}", move.SourceCategory.Id);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "move category");
        }
    }

    private async void OnDeleteConfirmedAsync(DeleteCategoryViewModel delete)
    {
        if (delete.Category is null)
        {
            return;
        }

        try
        {
            // MoveToParent on a root category has no parent and sends null, the same as the
            // uncategorize default; MoveToCategory with no target chosen also sends null.
            Guid? targetId = delete.SelectedOption switch
            {
                DeleteTransactionOption.MoveToParent => delete.Category.Parent?.Id,
                DeleteTransactionOption.MoveToCategory => delete.TargetCategory?.Id,
                _ => null // Uncategorize
            };

            await _mediator.Send(new DeleteCategoryCommand(
                delete.Category.Id,
                targetId));

            _cacheInvalidationService?.InvalidateCategories("CategoryDeleted");
            IsDeleteDialogOpen = false;
            // The selection is cleared before reloading because the deleted item will not be in
            // the rebuilt tree.
            SelectedCategory = null;
            await LoadCategoriesAsync();

            ShowSuccess("Category deleted successfully");
            LogInfo("Category deleted: {CategoryId}", delete.Category.Id);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "delete category");
        }
    }

    [RelayCommand]
    private async Task OpenCategoryToolsAsync()
    {
        // The flag is set before initializing, so the tools dialog opens at once and fills in when
        // InitializeAsync completes.
        IsCategoryToolsOpen = true;
        await CategoryToolsViewModel.InitializeAsync();
    }

    private async void OnCategoryToolsClosedAsync()
    {
        IsCategoryToolsOpen = false;
        // The category cache is invalidated and the tree reloaded each time the tools dialog
        // closes.
        _cacheInvalidationService?.InvalidateCategories(
            "CategoryToolsApplied");
        await LoadCategoriesAsync();
    }

    /// <summary>
    /// Removes a node locally without a reload: it is detached from its parent or from the root
    /// list, then it and its descendants leave the flat list and the filtered view is rebuilt.
    /// </summary>
    private void RemoveCategory(CategoryTreeItemViewModel category)
    {
        // Remove from parent's children
        if (category.Parent != null)
        {
            category.Parent.RemoveChild(category);
        }
        else
        {
            Categories.Remove(category);
        }

        // Remove from flat list
        _allCategories.Remove(category);

        // Remove descendants from flat list
        foreach (var descendant in category.GetAllDescendants().ToList())
        {
            _allCategories.Remove(descendant);
        }

        FilterCategories();
    }

    /// <summary>
    /// Must run on every newly mapped root; it recurses into Children, so each node in the subtree
    /// gets the callbacks.
    /// </summary>
    private void WireUpCallbacks(CategoryTreeItemViewModel category)
    {
        category.OnSelected = SelectCategory;
        // Each menu request selects the item first, because the command methods act on
        // SelectedCategory.
        category.OnEditRequested = c =>
        {
            SelectedCategory = c;
            EditCategory();
        };
        category.OnDeleteRequested = c =>
        {
            SelectedCategory = c;
            DeleteCategory();
        };
        category.OnMergeRequested = c =>
        {
            SelectedCategory = c;
            MergeCategory();
        };
        category.OnMoveRequested = c =>
        {
            SelectedCategory = c;
            MoveCategory();
        };

        // Inline edits are saved without a reload, so the in-memory tree keeps the values the user
        // typed.
        category.OnInlineSave = OnInlineSaveAsync;

        foreach (var child in category.Children)
        {
            WireUpCallbacks(child);
        }
    }

    private async void OnInlineSaveAsync(CategoryTreeItemViewModel category, bool includeName)
    {
        // The virtual Uncategorized entry has no stored category, so inline edits to it are not
        // sent.
        if (_mediator is null || category.IsUncategorized)
        {
            return;
        }

        try
        {
            var updateRequest = new UpdateCategoryRequest
            {
                Name = includeName ? category.Name?.Trim() : null,

                Type = category.Type,
                Icon = category.Icon,
                Color = category.Color,
                UsageType = category.UsageType switch
                {
                    "Business" => CategoryUsageType.Business,
                    "Personal" => CategoryUsageType.Personal,
                    _ => CategoryUsageType.Either
                },
                IsHidden = category.IsHidden,
                TaxCategoryId = category.TaxCategoryId ?? Guid.Empty,
                DeductiblePercent = category.DeductiblePercent
            };

            await _mediator.Send(new UpdateCategoryCommand(category.Id, updateRequest));
            _cacheInvalidationService?.InvalidateCategories("CategoryInlineEdit");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "save category");
        }
    }
}
