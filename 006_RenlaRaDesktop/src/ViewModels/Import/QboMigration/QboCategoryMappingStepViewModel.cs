using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel for the category mapping step - wizard step 6.
/// Allows users to configure how QBO categories should be handled during migration.
/// </summary>
public partial class QboCategoryMappingStepViewModel : ViewModelBase
{
    #region Observable Properties

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary), nameof(ShowDetailedList))]
    private CategoryImportMode _selectedMode;

    [ObservableProperty]
    private string? _filterText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    private int _newCategoryCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    private int _mappedCategoryCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    private int _uncategorizedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    private int _useAiCount;

    /// <summary>
    /// Whether to show the detailed category list in Custom mode.
    /// </summary>
    public bool ShowDetailedList => SelectedMode == CategoryImportMode.Custom;

    partial void OnSelectedModeChanged(CategoryImportMode value)
    {
        // The counts come only from the items' actions, not from the mode. Recomputing them here
        // keeps Custom's breakdown current when it becomes visible.
        UpdateCounts();
        // The count setters raise Summary only when a count changes. This call refreshes the text
        // when the mode changes but the counts do not.
        OnPropertyChanged(nameof(Summary));
    }

    partial void OnFilterTextChanged(string? value)
    {
        RefreshFilteredCollections();
    }

    #endregion

    #region Collections

    /// <summary>
    /// Expense and asset categories.
    /// </summary>
    public ObservableCollection<CategoryMappingItemViewModel> ExpenseCategories { get; }

    /// <summary>
    /// Income categories.
    /// </summary>
    public ObservableCollection<CategoryMappingItemViewModel> IncomeCategories { get; }

    /// <summary>
    /// Filtered expense and asset categories based on FilterText.
    /// </summary>
    public ObservableCollection<CategoryMappingItemViewModel> FilteredExpenseCategories { get; }

    /// <summary>
    /// Filtered income categories based on FilterText.
    /// </summary>
    public ObservableCollection<CategoryMappingItemViewModel> FilteredIncomeCategories { get; }

    public QboCategoryMappingStepViewModel()
    {
        ExpenseCategories = [];
        IncomeCategories = [];
        FilteredExpenseCategories = [];
        FilteredIncomeCategories = [];
        MappingActions = new ObservableCollection<CategoryMappingAction>(Enum.GetValues<CategoryMappingAction>());
        AvailableCategoryTypes = Enum.GetValues<CategoryType>();
    }

    #endregion

    #region Validation

    /// <summary>
    /// Whether the user can proceed to the next step.
    /// Always true since default mode (UseExisting) is always valid.
    /// </summary>
    public bool CanProceed => true;

    /// <summary>
    /// Summary of the current configuration.
    /// </summary>
    public string Summary
    {
        get
        {
            // The total always covers every category, not just those passing the current filter.
            var total = ExpenseCategories.Count + IncomeCategories.Count;

            return SelectedMode switch
            {
                CategoryImportMode.UseExisting => $"{total} categories will be created/matched from QuickBooks",
                CategoryImportMode.UseAI => $"{total} categories - AI will categorize all transactions",
                CategoryImportMode.Custom => GetCustomModeSummary(total),
                _ => $"{total} categories"
            };
        }
    }

    private string GetCustomModeSummary(int total)
    {
        var parts = new List<string>();

        if (NewCategoryCount > 0)
            parts.Add($"{NewCategoryCount} new");
        if (MappedCategoryCount > 0)
            parts.Add($"{MappedCategoryCount} mapped");
        if (UseAiCount > 0)
            parts.Add($"{UseAiCount} AI");
        if (UncategorizedCount > 0)
            parts.Add($"{UncategorizedCount} uncategorized");

        // With no categories, or with no action counted, only the total is shown and no
        // parentheses appear.
        return parts.Count > 0 ? $"{total} categories ({string.Join(", ", parts)})" : $"{total} categories";
    }

    #endregion

    #region Available Options

    /// <summary>
    /// Available mapping actions.
    /// </summary>
    public ObservableCollection<CategoryMappingAction> MappingActions { get; }

    /// <summary>
    /// Available category types.
    /// </summary>
    public IReadOnlyList<CategoryType> AvailableCategoryTypes { get; }

    #endregion

    #region Commands

    /// <summary>
    /// Create all missing categories (set all to CreateNew).
    /// </summary>
    [RelayCommand]
    private void CreateAllMissing()
    {
        foreach (var vm in ExpenseCategories.Concat(IncomeCategories))
        {
            // Only rows already mapped to an existing category are left alone. Every other action
            // is overwritten, so this bulk command never discards a user's explicit match. The
            // same rule applies in the other two bulk commands.
            if (vm.Action != CategoryMappingAction.MapToExisting)
            {
                vm.Action = CategoryMappingAction.CreateNew;
            }
        }
    }

    /// <summary>
    /// Mark all uncategorized.
    /// </summary>
    [RelayCommand]
    private void MarkAllUncategorized()
    {
        foreach (var vm in ExpenseCategories.Concat(IncomeCategories))
        {
            if (vm.Action != CategoryMappingAction.MapToExisting)
            {
                vm.Action = CategoryMappingAction.LeaveUncategorized;
            }
        }
    }

    /// <summary>
    /// Mark all for AI categorization.
    /// </summary>
    [RelayCommand]
    private void MarkAllUseAI()
    {
        foreach (var vm in ExpenseCategories.Concat(IncomeCategories))
        {
            if (vm.Action != CategoryMappingAction.MapToExisting)
            {
                vm.Action = CategoryMappingAction.UseAI;
            }
        }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes the view model with analysis data.
    /// </summary>
    public void Initialize(QboMigrationAnalysisDto analysis, IEnumerable<CategoryMappingDto> mappings)
    {
        ExpenseCategories.Clear();
        IncomeCategories.Clear();

        // The input is materialized into a list so default mappings can be appended, and so a lazy
        // sequence is not enumerated more than once.
        var mappingList = mappings.ToList();

        // If no mappings provided, create default ones from analysis categories
        if (mappingList.Count == 0 && analysis.Categories.Count > 0)
        {
            foreach (var category in analysis.Categories)
            {
                // The defaults start as CreateNew, using the analysis display name and the
                // inferred type.
                mappingList.Add(new CategoryMappingDto
                {
                    QboCategoryName = category.QboCategoryName,
                    CategoryInfo = category,
                    Action = CategoryMappingAction.CreateNew,
                    NewCategoryName = category.DisplayName,
                    NewCategoryType = category.InferredType
                });
            }
        }

        foreach (var mapping in mappingList)
        {
            var viewModel = new CategoryMappingItemViewModel(mapping);
            // Counts follow per-item edits only through this subscription. Items created any other
            // way would not update the summary.
            viewModel.PropertyChanged += OnMappingPropertyChanged;

            // Only income-like inferred types go to the income list. Everything else, including
            // assets, lands in the expense list.
            if (mapping.CategoryInfo.InferredType.IsIncomeLike())
            {
                IncomeCategories.Add(viewModel);
            }
            else
            {
                ExpenseCategories.Add(viewModel);
            }
        }

        // Counts and filtered views are rebuilt only after both master lists are filled. Until
        // this call, the filtered collections stay empty.
        UpdateCounts();
        RefreshFilteredCollections();
    }

    private void OnMappingPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CategoryMappingItemViewModel.Action))
        {
            UpdateCounts();
        }
    }

    private void UpdateCounts()
    {
        // This is a lazy concatenation, so each Count below walks both lists again. Each
        // assignment raises Summary only when its value actually changes.
        var allMappings = ExpenseCategories.Concat(IncomeCategories);
        NewCategoryCount = allMappings.Count(m => m.Action == CategoryMappingAction.CreateNew);
        MappedCategoryCount = allMappings.Count(m => m.Action == CategoryMappingAction.MapToExisting);
        UseAiCount = allMappings.Count(m => m.Action == CategoryMappingAction.UseAI);
        UncategorizedCount = allMappings.Count(m => m.Action == CategoryMappingAction.LeaveUncategorized);
    }

    /// <summary>
    /// Gets the current mappings as DTOs based on the selected mode.
    /// </summary>
    public IReadOnlyList<CategoryMappingDto> GetMappings()
    {
        var allViewModels = ExpenseCategories.Concat(IncomeCategories).ToList();

        return SelectedMode switch
        {
            CategoryImportMode.UseExisting =>
                // Override: keep MapToExisting, convert everything else -> CreateNew
                allViewModels.Select(vm =>
                {
                    var dto = vm.ToDto();
                    // This overrides only the returned DTO, never the item view models. A user can
                    // switch to UseExisting and back to Custom without losing per-category
                    // choices. For example, an item set to MarkAsUncategorized is exported as
                    // CreateNew here, and an item set to MapToExisting stays MapToExisting.
                    return dto with
                    {
                        Action = dto.Action == CategoryMappingAction.MapToExisting
                            ? CategoryMappingAction.MapToExisting
                            : CategoryMappingAction.CreateNew
                    };
                }).ToList(),

            CategoryImportMode.UseAI =>
                // Override: all categories -> AI
                allViewModels.Select(vm =>
                {
                    var dto = vm.ToDto();
                    // Unlike UseExisting, this also replaces MapToExisting. Every exported row
                    // goes to AI, whatever the user set per category.
                    return dto with { Action = CategoryMappingAction.UseAI };
                }).ToList(),

            CategoryImportMode.Custom =>
                // Respect per-category decisions
                allViewModels.Select(vm => vm.ToDto()).ToList(),

            _ => allViewModels.Select(vm => vm.ToDto()).ToList()
        };
    }

    #endregion

    #region Filtering

    private void RefreshFilteredCollections()
    {
        // The filtered collections are rebuilt from the master lists each time. They hold the same
        // item instances, so edits made through a filtered view still update the counts.
        FilteredExpenseCategories.Clear();
        FilteredIncomeCategories.Clear();

        // A null, empty or whitespace-only filter shows every category. Otherwise the trimmed text
        // is matched.
        var filter = FilterText?.Trim() ?? string.Empty;
        var hasFilter = !string.IsNullOrEmpty(filter);

        foreach (var vm in ExpenseCategories)
        {
            if (!hasFilter || MatchesFilter(vm, filter))
            {
                FilteredExpenseCategories.Add(vm);
            }
        }

        foreach (var vm in IncomeCategories)
        {
            if (!hasFilter || MatchesFilter(vm, filter))
            {
                FilteredIncomeCategories.Add(vm);
            }
        }
    }

    private static bool MatchesFilter(CategoryMappingItemViewModel category, string filter)
    {
        // A case-insensitive substring match on either the display name or the QBO name is enough
        // to include the row.
        return category.DisplayName.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
               category.QboCategoryName.Contains(filter, StringComparison.OrdinalIgnoreCase);
    }

    #endregion
}

/// <summary>
/// ViewModel for a single category mapping item.
/// </summary>
public partial class CategoryMappingItemViewModel : ViewModelBase
{
    private readonly CategoryMappingDto _original;

    /// <summary>
    /// The QBO category name.
    /// </summary>
    public string QboCategoryName { get; }

    /// <summary>
    /// Display name of the category.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Usage count in QBO.
    /// </summary>
    public int UsageCount { get; }

    /// <summary>
    /// Whether this mapping was automatically matched.
    /// </summary>
    public bool IsAutoMatched { get; }

    /// <summary>
    /// Changing the action also toggles which option panel is visible for this row.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNewCategoryOptions), nameof(ShowExistingCategoryOptions))]
    private CategoryMappingAction _action;

    [ObservableProperty]
    private string? _newCategoryName;

    [ObservableProperty]
    private CategoryType _newCategoryType;

    [ObservableProperty]
    private Guid? _existingCategoryId;

    [ObservableProperty]
    private string? _existingCategoryName;

    public CategoryMappingItemViewModel(CategoryMappingDto mapping)
    {
        // The source DTO is kept so that ToDto can carry forward fields this view model does not
        // expose, such as CategoryInfo.
        _original = mapping;
        QboCategoryName = mapping.QboCategoryName;
        DisplayName = mapping.CategoryInfo.DisplayName;
        UsageCount = mapping.CategoryInfo.UsageCount;
        IsAutoMatched = mapping.IsAutoMatched;

        // Initialize from mapping
        Action = mapping.Action;
        NewCategoryName = mapping.NewCategoryName;
        NewCategoryType = mapping.NewCategoryType;
        ExistingCategoryId = mapping.ExistingCategoryId;
        ExistingCategoryName = mapping.ExistingCategoryName;
    }

    /// <summary>
    /// Gets whether to show new category options based on action.
    /// </summary>
    public bool ShowNewCategoryOptions => Action == CategoryMappingAction.CreateNew;

    /// <summary>
    /// Gets whether to show existing category options based on action.
    /// </summary>
    public bool ShowExistingCategoryOptions => Action == CategoryMappingAction.MapToExisting;

    /// <summary>
    /// Converts back to a DTO with current values.
    /// </summary>
    public CategoryMappingDto ToDto()
    {
        // Only the five editable fields are replaced. Every other field comes unchanged from the
        // mapping given to the constructor.
        return _original with
        {
            Action = Action,
            NewCategoryName = NewCategoryName,
            NewCategoryType = NewCategoryType,
            ExistingCategoryId = ExistingCategoryId,
            ExistingCategoryName = ExistingCategoryName
        };
    }
}
