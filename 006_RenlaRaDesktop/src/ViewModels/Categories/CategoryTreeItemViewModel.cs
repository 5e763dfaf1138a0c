using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// Represents a single category item in the tree view.
/// </summary>
public partial class CategoryTreeItemViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the category ID.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets or sets the category name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayName))]
    private string _name = string.Empty;

    /// <summary>
    /// Gets or sets the category type (Expense, Income, Transfer).
    /// </summary>
    [ObservableProperty]
    private CategoryType _type = CategoryType.Expense;

    /// <summary>
    /// Gets or sets the category icon (emoji or icon code).
    /// </summary>
    [ObservableProperty]
    private string _icon = "🏷️";

    /// <summary>
    /// Gets or sets the category color (hex).
    /// </summary>
    [ObservableProperty]
    private string _color = "#3B82F6";

    /// <summary>
    /// Gets or sets whether this category is hidden from dropdowns.
    /// </summary>
    [ObservableProperty]
    private bool _isHidden;

    /// <summary>
    /// Gets or sets the usage type (Personal, Business, or NotSet).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBusiness))]
    [NotifyPropertyChangedFor(nameof(IsNotSet))]
    [NotifyPropertyChangedFor(nameof(UsageTypeIcon))]
    [NotifyPropertyChangedFor(nameof(UsageTypeLabel))]
    private string _usageType = "Not Set";

    /// <summary>
    /// Gets or sets the tax category ID for mapping to tax categories.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTaxDeductible))]
    private Guid? _taxCategoryId;

    /// <summary>
    /// Gets or sets the tax-deductible percentage (0-100).
    /// </summary>
    [ObservableProperty]
    private decimal _deductiblePercent = 100m;

    /// <summary>
    /// Gets whether this category is tax deductible.
    /// </summary>
    public bool IsTaxDeductible => TaxCategoryId.HasValue;

    /// <summary>
    /// Gets whether this category is used for business.
    /// </summary>
    public bool IsBusiness => UsageType == "Business";

    /// <summary>
    /// Gets whether the user hasn't classified this as personal or business.
    /// </summary>
    public bool IsNotSet => !IsGroupHeader && UsageType != "Personal" && UsageType != "Business";

    /// <summary>
    /// Gets the icon name for the current usage type.
    /// </summary>
    public string UsageTypeIcon => UsageType switch
    {
        "Personal" => "Person",
        "Business" => "Briefcase",
        _ => "Warning"
    };

    /// <summary>
    /// Gets the display label for the current usage type.
    /// </summary>
    public string UsageTypeLabel => UsageType switch
    {
        "Personal" => "Personal",
        "Business" => "Business",
        _ => "Not Set"
    };

    /// <summary>
    /// Gets or sets the transaction count.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInUse))]
    private int _transactionCount;

    /// <summary>
    /// Gets or sets the total amount this month.
    /// </summary>
    [ObservableProperty]
    private decimal _thisMonthAmount;

    /// <summary>
    /// Gets or sets the total amount last month.
    /// </summary>
    [ObservableProperty]
    private decimal _lastMonthAmount;

    /// <summary>
    /// Gets or sets the total amount this quarter.
    /// </summary>
    [ObservableProperty]
    private decimal _thisQuarterAmount;

    /// <summary>
    /// Gets or sets the total amount last quarter.
    /// </summary>
    [ObservableProperty]
    private decimal _lastQuarterAmount;

    /// <summary>
    /// Gets or sets the total amount last 30 days.
    /// </summary>
    [ObservableProperty]
    private decimal _last30DaysAmount;

    /// <summary>
    /// Gets or sets the total amount last 60 days.
    /// </summary>
    [ObservableProperty]
    private decimal _last60DaysAmount;

    /// <summary>
    /// Gets or sets the total amount last 90 days.
    /// </summary>
    [ObservableProperty]
    private decimal _last90DaysAmount;

    /// <summary>
    /// Gets or sets the total amount year-to-date.
    /// </summary>
    [ObservableProperty]
    private decimal _yearToDateAmount;

    /// <summary>
    /// Gets or sets the total amount all-time.
    /// </summary>
    [ObservableProperty]
    private decimal _allTimeAmount;

    /// <summary>
    /// Gets or sets the budget amount for the current month (null if no budget).
    /// </summary>
    [ObservableProperty]
    private decimal? _budgetAmount;

    /// <summary>
    /// Gets whether this category is in use.
    /// </summary>
    public bool IsInUse => TransactionCount > 0;

    /// <summary>
    /// Gets the nesting level (0 for root categories).
    /// </summary>
    public int Level => Parent == null ? 0 : Parent.Level + 1;

    /// <summary>
    /// Gets whether this item has children.
    /// </summary>
    public bool HasChildren => Children.Count > 0;

    /// <summary>
    /// Gets or sets whether this item is expanded.
    /// </summary>
    [ObservableProperty]
    private bool _isExpanded = true;

    /// <summary>
    /// Gets or sets whether this item is selected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Gets or sets whether this item is filtered out by search.
    /// </summary>
    [ObservableProperty]
    private bool _isFilteredOut;

    /// <summary>
    /// Gets or sets whether this is the Uncategorized/Not Set item.
    /// </summary>
    [ObservableProperty]
    private bool _isUncategorized;

    /// <summary>
    /// Gets or sets whether this is a group header (Personal/Business).
    /// </summary>
    [ObservableProperty]
    private bool _isGroupHeader;

    /// <summary>
    /// Gets or sets the icon symbol for group headers.
    /// </summary>
    [ObservableProperty]
    private Symbol _iconSymbol = Symbol.Tag;

    /// <summary>
    /// Gets or sets the icon color resource key for group headers.
    /// </summary>
    [ObservableProperty]
    private string _iconColorKey = "TextSecondaryBrush";

    /// <summary>
    /// Gets whether this is a root-level category (not a child of another category).
    /// </summary>
    public bool IsRootCategory => Parent == null && !IsGroupHeader && !IsUncategorized;

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName => Name;

    /// <summary>
    /// Gets the name of the parent category (for search filtering).
    /// </summary>
    public string? ParentName => Parent?.Name;

    /// <summary>
    /// Gets the budget status text.
    /// </summary>
    public string? BudgetStatus
    {
        get
        {
            // Null means the category has no budget, so the view shows no status at all rather
            // than one computed against zero.
            if (!BudgetAmount.HasValue)
                return null;

            // The amount is taken as an absolute value, so spending stored as negative numbers is
            // compared against a positive budget. Example: -120 this month against a budget of 100
            // leaves -20 remaining, so the status is over budget.
            var spent = Math.Abs(ThisMonthAmount);
            var remaining = BudgetAmount.Value - spent;

            // A remaining amount of exactly zero counts as under budget. This matches
            // IsBudgetExceeded, which needs the spend to be strictly greater than the budget.
            return remaining >= 0
                ? $"Under budget ✓"
                : $"Over budget!";
        }
    }

    /// <summary>
    /// Gets whether the budget has been exceeded.
    /// </summary>
    public bool IsBudgetExceeded => BudgetAmount.HasValue && Math.Abs(ThisMonthAmount) > BudgetAmount.Value;

    /// <summary>
    /// Gets or sets the parent item (null for root items).
    /// </summary>
    [ObservableProperty]
    private CategoryTreeItemViewModel? _parent;

    /// <summary>
    /// Gets the collection of child items.
    /// </summary>
    public ObservableCollection<CategoryTreeItemViewModel> Children { get; } = new();

    /// <summary>
    /// Callback for when this item is selected.
    /// </summary>
    public Action<CategoryTreeItemViewModel>? OnSelected { get; set; }

    /// <summary>
    /// Callback for when edit is requested.
    /// </summary>
    public Action<CategoryTreeItemViewModel>? OnEditRequested { get; set; }

    /// <summary>
    /// Callback for when delete is requested.
    /// </summary>
    public Action<CategoryTreeItemViewModel>? OnDeleteRequested { get; set; }

    /// <summary>
    /// Callback for when merge is requested.
    /// </summary>
    public Action<CategoryTreeItemViewModel>? OnMergeRequested { get; set; }

    /// <summary>
    /// Callback for when move is requested.
    /// </summary>
    public Action<CategoryTreeItemViewModel>? OnMoveRequested { get; set; }

    /// <summary>
    /// Callback for when inline save occurs (isNew: true if creating a new category).
    /// </summary>
    public Action<CategoryTreeItemViewModel, bool>? OnInlineSave { get; set; }

    #region Commands

    [RelayCommand]
    private void ToggleExpanded()
    {
        // Only the flag flips here. Children stay in Children, and the view decides what a
        // collapsed item shows.
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    private void Select()
    {
        // This only sets the flag. The owner hears about it through OnIsSelectedChanged, which
        // invokes OnSelected.
        IsSelected = true;
    }

    [RelayCommand]
    private void Edit()
    {
        // All action commands do nothing when no owner has attached a callback.
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Merge()
    {
        OnMergeRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Move()
    {
        OnMoveRequested?.Invoke(this);
    }

    #endregion

    /// <summary>
    /// Creates a new CategoryTreeItemViewModel with a generated ID.
    /// </summary>
    public CategoryTreeItemViewModel()
    {
        // A fresh Id is generated for items not yet saved, so that IsAncestorOf comparisons still
        // work on them.
        Id = Guid.NewGuid();
    }

    /// <summary>
    /// Creates a new CategoryTreeItemViewModel with a specific ID.
    /// </summary>
    public CategoryTreeItemViewModel(Guid id)
    {
        // Use this overload for existing categories, so the item keeps the stored Id that the
        // owner's callbacks will receive.
        Id = id;
    }

    /// <summary>
    /// Adds a child item and sets the parent reference.
    /// </summary>
    public void AddChild(CategoryTreeItemViewModel child)
    {
        // The parent is set before the item is added to Children. Handlers reacting to the
        // collection change then already see the correct Parent, Level and ParentName. Level and
        // ParentName are computed values and raise no change notice of their own when the parent
        // changes.
        child.Parent = this;
        Children.Add(child);
        // HasChildren is computed from Children, so bindings are refreshed by hand here. Adding
        // through Children directly would skip this notice and leave Parent unset.
        OnPropertyChanged(nameof(HasChildren));
    }

    /// <summary>
    /// Removes a child item and clears the parent reference.
    /// </summary>
    public void RemoveChild(CategoryTreeItemViewModel child)
    {
        // Parent is cleared only when the child was actually present. An item that belongs to
        // another parent keeps its link when passed to the wrong parent.
        if (Children.Remove(child))
        {
            // Parent is cleared after removal. This keeps Level, IsRootCategory and GetFullPath
            // consistent for an item that has been moved out of the tree.
            child.Parent = null;
            OnPropertyChanged(nameof(HasChildren));
        }
    }

    /// <summary>
    /// Gets all descendants recursively.
    /// </summary>
    public IEnumerable<CategoryTreeItemViewModel> GetAllDescendants()
    {
        // This is a depth-first, pre-order walk done lazily. Changing any Children collection
        // while enumerating will throw, so take a list copy first when descendants are removed or
        // moved inside the loop.
        foreach (var child in Children)
        {
            yield return child;
            // Each level wraps a nested iterator, so the cost grows with depth times node count.
            foreach (var descendant in child.GetAllDescendants())
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Checks if this item is an ancestor of the given item.
    /// </summary>
    public bool IsAncestorOf(CategoryTreeItemViewModel other)
    {
        var parent = other.Parent;
        while (parent != null)
        {
            // Ancestry is matched by Id, not by reference, so a separate item built with the same
            // Id as this one also counts as an ancestor. The item itself is not its own ancestor,
            // because the walk starts at the parent of other.
            if (parent.Id == Id)
                return true;
            parent = parent.Parent;
        }
        return false;
    }

    /// <summary>
    /// Gets the full path from root to this item (e.g., "Food > Dining").
    /// </summary>
    public string GetFullPath()
    {
        // Ancestor names are inserted at the front, giving root-first order. Example: Dining under
        // Food yields "Food > Dining". A root item yields just its own Name.
        var path = new List<string> { Name };
        var current = Parent;
        while (current != null)
        {
            path.Insert(0, current.Name);
            current = current.Parent;
        }
        return string.Join(" > ", path);
    }

    /// <summary>
    /// The callback fires only when IsSelected turns true, and the generated setter skips unchanged
    /// values. Selecting an item that is already selected therefore does not raise OnSelected
    /// again; deselection never raises it.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        if (value)
        {
            OnSelected?.Invoke(this);
        }
    }
}
