using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Categorization;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// ViewModel for the category editor dialog (add/edit).
/// </summary>
public partial class CategoryEditorViewModel : ViewModelBase
{
    // === Mode and Identity ===
    public Guid? CategoryId { get; private set; }
    public bool IsEditing => CategoryId.HasValue;

    // === Editable Properties ===
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyPropertyChangedFor(nameof(NameError))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _name = string.Empty;

    /// <summary>
    /// Changing the type does not filter AvailableParents; parents of any type stay selectable.
    /// </summary>
    [ObservableProperty]
    private CategoryType _type = CategoryType.Expense;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedParentId))]
    private CategoryTreeItemViewModel? _selectedParent;

    [ObservableProperty]
    private string _selectedIcon = "🏷️";

    [ObservableProperty]
    private string _selectedColor = "#3B82F6";

    [ObservableProperty]
    private bool _isHidden = false;

    [ObservableProperty]
    private bool _isTaxDeductible = false;

    /// <summary>
    /// Kept at 100 when tax deductible is off, and saved as is, since ToTreeItem copies it
    /// regardless of IsTaxDeductible.
    /// </summary>
    [ObservableProperty]
    private decimal _deductiblePercent = 100m;

    [ObservableProperty]
    private bool _isBusiness = false;

    // === Dialog Control ===
    [ObservableProperty]
    private bool? _dialogResult;

    public string DialogTitle => IsEditing ? "Edit Category" : "Add Category";
    public string SaveButtonText => IsEditing ? "Save Changes" : "Add Category";
    public Guid? SelectedParentId
    {
        // The "No Parent" entry reads as null, the id its picker entry has.
        get => SelectedParent?.Id == Guid.Empty ? null : SelectedParent?.Id;
        set
        {
            // Null and Guid.Empty both mean top level; the "No Parent" entry is built with
            // Guid.Empty and is matched here by it.
            if (value == null || value == Guid.Empty)
                SelectedParent = AvailableParents.FirstOrDefault(p => p.Id == Guid.Empty);
            else
                SelectedParent = AvailableParents.FirstOrDefault(p => p.Id == value);
            // Raised even when SelectedParent does not change, so a binding that writes back an id
            // it cannot find still gets the value it reads.
            OnPropertyChanged(nameof(SelectedParentId));
        }
    }

    // === Computed Properties ===
    public bool CanSave => !string.IsNullOrWhiteSpace(Name);

    public string? NameError => string.IsNullOrWhiteSpace(Name)
        ? "Category name is required"
        : null;

    // === Available Lists ===
    public CategoryType[] CategoryTypes { get; } =
        Enum.GetValues<CategoryType>();

    public ObservableCollection<CategoryTreeItemViewModel> AvailableParents { get; } = new();

    public ObservableCollection<CategoryLookupItemWrapper> ParentCategoryItems { get; } = new();

    public ObservableCollection<string> AvailableIcons { get; } = new()
    {
        // Food & Drink
        "🍎", "🍕", "🍔", "🥗", "☕", "🍺", "🍷", "🍽️",
        // Shopping
        "🛍️", "👕", "👟", "💄",
        // Entertainment
        "🎮", "📱", "💻", "📚",
        // Home
        "🏠", "🔧", "💡", "🛋️", "🧹", "🌱",
        // Transportation
        "🚗", "⛽", "🚌", "✈️", "🚲", "🛵",
        // Health
        "💊", "🏥", "🏋️", "💇",
        // Finance
        "💰", "💳", "📈", "🏦", "💵", "💼", "📊",
        // Office / Business
        "📝", "🖨️",
        // Misc
        "⭐", "🎁", "🎉", "❓", "📂", "🏷️"
    };

    public ObservableCollection<string> AvailableColors { get; } = new()
    {
        "#3B82F6",  // Blue
        "#10B981",  // Green
        "#EF4444",  // Red
        "#F59E0B",  // Amber
        "#8B5CF6",  // Purple
        "#F97316",  // Orange
        "#EC4899",  // Pink
        "#14B8A6",  // Teal
        "#64748B"   // Gray
    };

    // === Callbacks ===
    public Action<CategoryEditorViewModel>? OnSave { get; set; }
    public Action? OnCancel { get; set; }

    // === Initialization ===
    public CategoryEditorViewModel()
    {
    }

    /// <summary>
    /// Load available parent categories (excluding self and descendants when editing).
    /// </summary>
    public void LoadParentCategories(IEnumerable<CategoryTreeItemViewModel> allCategories, Guid? excludeId = null)
    {
        AvailableParents.Clear();
        ParentCategoryItems.Clear();

        // Add "No Parent" option
        AvailableParents.Add(new CategoryTreeItemViewModel(Guid.Empty) { Name = "(No Parent - Top Level)" });
        // Null id stands for top level here, while AvailableParents uses Guid.Empty for the same
        // entry; both lists keep the same order.
        ParentCategoryItems.Add(new CategoryLookupItemWrapper(null, "(No Parent - Top Level)", ""));

        foreach (var category in allCategories)
        {
            // Exclude Uncategorized, self, and descendants
            if (excludeId.HasValue)
            {
                if (category.Id == excludeId.Value)
                    continue;
                // Skips the edited one's descendants, since choosing one of them as parent would
                // form a loop; its ancestors stay selectable.
                if (new CategoryTreeItemViewModel(excludeId.Value).IsAncestorOf(category))
                    continue;
            }

            // Uncategorized is never offered as a parent, matching CategoryTypes, which leaves it
            // out of the type choices.
            if (!category.IsUncategorized)
            {
                AvailableParents.Add(category);
                ParentCategoryItems.Add(new CategoryLookupItemWrapper(category.Id, category.Name, category.Type.ToString()));
            }
        }
    }

    /// <summary>
    /// Load existing category data for editing.
    /// </summary>
    public void LoadCategory(CategoryTreeItemViewModel category)
    {
        CategoryId = category.Id;
        Name = category.Name;
        Type = category.Type;
        SelectedIcon = category.Icon;
        SelectedColor = category.Color;
        IsHidden = category.IsHidden;
        IsTaxDeductible = category.IsTaxDeductible;
        DeductiblePercent = category.DeductiblePercent;
        IsBusiness = category.IsBusiness;

        // Find and select parent
        if (category.Parent != null)
        {
            // If the parent was excluded or is missing from AvailableParents, this leaves
            // SelectedParent null.
            SelectedParent = AvailableParents.FirstOrDefault(p => p.Id == category.Parent.Id);
        }
        else
        {
            // Relies on LoadParentCategories having run first, so index 0 is the "No Parent"
            // entry; with an empty list this yields null.
            SelectedParent = AvailableParents.FirstOrDefault(); // "No Parent" option
        }

        OnPropertyChanged(nameof(IsEditing));
        // Notify computed properties
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
        // SelectedParent notifies SelectedParentId itself; this extra notice keeps bindings in
        // step after a full load.
        OnPropertyChanged(nameof(SelectedParentId));
    }

    /// <summary>
    /// Reset for adding a new category.
    /// </summary>
    public void Reset()
    {
        CategoryId = null;
        Name = string.Empty;
        Type = CategoryType.Expense;
        SelectedIcon = "🏷️";
        SelectedColor = "#3B82F6";
        IsHidden = false;
        IsTaxDeductible = false;
        DeductiblePercent = 100m;
        IsBusiness = false;
        // Needs AvailableParents loaded beforehand so this picks the "No Parent" entry.
        SelectedParent = AvailableParents.FirstOrDefault();
        DialogResult = null;
        OnPropertyChanged(nameof(IsEditing));
        // Notify computed properties
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
    }

    /// <summary>
    /// Convert to CategoryTreeItemViewModel for saving.
    /// </summary>
    public CategoryTreeItemViewModel ToTreeItem()
    {
        // An existing id is kept when editing; a new one is only created when adding.
        var item = new CategoryTreeItemViewModel(CategoryId ?? Guid.NewGuid())
        {
            Name = Name.Trim(),
            Type = Type,
            Icon = SelectedIcon,
            Color = SelectedColor,
            IsHidden = IsHidden,
            UsageType = IsBusiness ? "Business" : "Not Set",
            DeductiblePercent = DeductiblePercent
        };

        // The top-level entry is recognised by its display text, so renaming "(No Parent - Top
        // Level)" would make it become a real parent.
        if (SelectedParent != null && !string.IsNullOrEmpty(SelectedParent.Name) && !SelectedParent.Name.Contains("No Parent"))
        {
            item.Parent = SelectedParent;
        }

        return item;
    }

    // === Commands ===
    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        // DialogResult is set before the callback, so OnSave sees it already true.
        DialogResult = true;
        OnSave?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }

    [RelayCommand]
    private void SelectIcon(string icon)
    {
        SelectedIcon = icon;
    }

    [RelayCommand]
    private void SelectColor(string color)
    {
        SelectedColor = color;
    }
}
