using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// A hierarchical category selection control that replaces flat category ComboBoxes
/// with a single-click popup tree picker. Supports search filtering and keyboard navigation.
/// </summary>
public partial class CategoryPicker : UserControl
{
    /// <summary>
    /// This defaults to two-way, so a bound view model receives picks without declaring a binding
    /// mode.
    /// </summary>
    public static readonly StyledProperty<string?> SelectedCategoryProperty =
        AvaloniaProperty.Register<CategoryPicker, string?>(nameof(SelectedCategory), null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<string?> SelectedCategoryDisplayProperty =
        AvaloniaProperty.Register<CategoryPicker, string?>(nameof(SelectedCategoryDisplay), "Select category...", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<bool> IsDropdownOpenProperty =
        AvaloniaProperty.Register<CategoryPicker, bool>(nameof(IsDropdownOpen), false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string?> SearchTextProperty =
        AvaloniaProperty.Register<CategoryPicker, string?>(nameof(SearchText), string.Empty, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly DirectProperty<CategoryPicker, ObservableCollection<CategoryItem>> CategoriesProperty =
        AvaloniaProperty.RegisterDirect<CategoryPicker, ObservableCollection<CategoryItem>>(
            nameof(Categories),
            o => o.Categories,
            (o, v) => o.Categories = v,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly DirectProperty<CategoryPicker, ObservableCollection<CategoryItem>> AccountsProperty =
        AvaloniaProperty.RegisterDirect<CategoryPicker, ObservableCollection<CategoryItem>>(
            nameof(Accounts),
            o => o.Accounts,
            (o, v) => o.Accounts = v,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// This is read-only, with no setter registered. It is filled only by FilterCategories.
    /// </summary>
    public static readonly DirectProperty<CategoryPicker, ObservableCollection<CategoryItem>> FilteredCategoriesProperty =
        AvaloniaProperty.RegisterDirect<CategoryPicker, ObservableCollection<CategoryItem>>(
            nameof(FilteredCategories),
            o => o.FilteredCategories,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<Guid?> CurrentAccountIdProperty =
        AvaloniaProperty.Register<CategoryPicker, Guid?>(nameof(CurrentAccountId), null, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// The selected category path (e.g., "Food/Groceries"). Two-way bound.
    /// </summary>
    public string? SelectedCategory
    {
        get => GetValue(SelectedCategoryProperty);
        set => SetValue(SelectedCategoryProperty, value);
    }

    /// <summary>
    /// Display text for the selected category, or a placeholder when none is selected.
    /// </summary>
    public string? SelectedCategoryDisplay
    {
        get => GetValue(SelectedCategoryDisplayProperty);
        set => SetValue(SelectedCategoryDisplayProperty, value);
    }

    /// <summary>
    /// Whether the dropdown popup is currently open. Bound for programmatic control.
    /// </summary>
    public bool IsDropdownOpen
    {
        get => GetValue(IsDropdownOpenProperty);
        set => SetValue(IsDropdownOpenProperty, value);
    }

    /// <summary>
    /// Search filter text bound to the search TextBox.
    /// </summary>
    public string? SearchText
    {
        get => GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    private ObservableCollection<CategoryItem> _categories = new();
    private ObservableCollection<CategoryItem> _accounts = new();
    private ObservableCollection<CategoryItem> _filteredCategories = new();

    /// <summary>
    /// Full hierarchical category list.
    /// </summary>
    public ObservableCollection<CategoryItem> Categories
    {
        get => _categories;
        set
        {
            // Replacing either source collection rebuilds the filtered view right away.
            SetAndRaise(CategoriesProperty, ref _categories, value);
            FilterCategories();
        }
    }

    /// <summary>
    /// Account list — appears at the TOP ABOVE expense categories (critical for transfers).
    /// </summary>
    public ObservableCollection<CategoryItem> Accounts
    {
        get => _accounts;
        set
        {
            SetAndRaise(AccountsProperty, ref _accounts, value);
            FilterCategories();
        }
    }

    /// <summary>
    /// Current account ID to exclude from its own transfer destination list.
    /// </summary>
    public Guid? CurrentAccountId
    {
        get => GetValue(CurrentAccountIdProperty);
        set => SetValue(CurrentAccountIdProperty, value);
    }

    /// <summary>
    /// Filtered category tree based on search text. Shows matching items
    /// and parents that have matching children.
    /// </summary>
    public ObservableCollection<CategoryItem> FilteredCategories
    {
        get => _filteredCategories;
        private set => SetAndRaise(FilteredCategoriesProperty, ref _filteredCategories, value);
    }

    /// <summary>
    /// Raised when a category is selected (user picks one from the dropdown).
    /// </summary>
    public event EventHandler<string?>? CategorySelected;

    public CategoryPicker()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == SelectedCategoryProperty)
        {
            UpdateSelectedCategoryDisplay();
            UpdateSelectionState();
        }
        else if (change.Property == SearchTextProperty)
        {
            // A search change rebuilds the list. The TextBox's TextChanged handler also rebuilds
            // it.
            FilterCategories();
        }
        else if (change.Property == CurrentAccountIdProperty)
        {
            // Changing the current account rebuilds the list so that account drops out of the
            // transfer targets.
            FilterCategories();
        }
        else if (change.Property == IsDropdownOpenProperty)
        {
            if (IsDropdownOpen)
            {
                // Focus search box when dropdown opens
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var searchBox = this.FindControl<TextBox>("SearchTextBox");
                    searchBox?.Focus();
                });
            }
        }
    }

    private void UpdateSelectedCategoryDisplay()
    {
        // An empty string counts as no selection, the same as null, and shows the placeholder.
        SelectedCategoryDisplay = string.IsNullOrEmpty(SelectedCategory)
            ? "Select category..."
            : SelectedCategory;
    }

    /// <summary>
    /// Only two levels are walked, parents and their direct children. Deeper items would keep a
    /// stale IsSelected.
    /// </summary>
    private void UpdateSelectionState()
    {
        // Update IsSelected on all items in the tree
        if (_categories == null) return;

        foreach (var item in _categories)
        {
            item.IsSelected = item.FullPath == SelectedCategory;
            foreach (var child in item.Children)
            {
                child.IsSelected = child.FullPath == SelectedCategory;
            }
        }
    }

    private void FilterCategories()
    {
        // Matching is case-insensitive by lowering both sides with the invariant culture. For
        // example, "gro" matches "Groceries".
        var searchLower = SearchText?.ToLowerInvariant() ?? string.Empty;
        // The same collection instance is cleared and refilled rather than replaced, so the bound
        // ItemsControl follows the collection change notifications and the private setter is never
        // needed here.
        _filteredCategories.Clear();

        // ── Add accounts at top (above expense categories) ──────
        if (_accounts != null && _accounts.Count > 0)
        {
            // The group's empty FullPath is never selected through a click. The group is only
            // added when it has children, and clicking a group with children only toggles it.
            var accountsGroup = new CategoryItem
            {
                Name = "Transfer To/From",
                FullPath = "",
                IsExpanded = true,
                IsAccount = true
            };

            // Account items are added as the same instances into a freshly built group. Their
            // IsSelected is refreshed here because UpdateSelectionState only walks _categories.
            foreach (var child in _accounts)
            {
                // Exclude the current account
                if (CurrentAccountId.HasValue && child.AccountId == CurrentAccountId.Value)
                    continue;

                // Filter by search text
                if (!string.IsNullOrEmpty(searchLower) &&
                    !child.Name.ToLowerInvariant().Contains(searchLower))
                    continue;

                // Accounts reach this flag only through filtering, so it is set on every rebuild.
                child.IsSelected = child.FullPath == SelectedCategory;
                accountsGroup.Children.Add(child);
            }

            // When search or exclusion leaves no accounts, the whole transfer section is omitted
            // instead of showing an empty header.
            if (accountsGroup.Children.Count > 0)
            {
                _filteredCategories.Add(accountsGroup);
            }
        }

        // ── Add expense/other categories ────────────────────────
        if (_categories == null) return;

        foreach (var parent in _categories)
        {
            // With no search text the original parent objects are added as they are, so each keeps
            // its own IsExpanded state.
            if (string.IsNullOrEmpty(searchLower))
            {
                // No search — show all
                _filteredCategories.Add(parent);
                continue;
            }

            // Check if parent matches
            bool parentMatches = parent.Name.ToLowerInvariant().Contains(searchLower);

            // Check if any child matches
            var matchingChildren = parent.Children
                .Where(c => c.Name.ToLowerInvariant().Contains(searchLower))
                .ToList();

            if (parentMatches || matchingChildren.Count > 0)
            {
                // Create a filtered copy with only matching children
                var filteredParent = new CategoryItem
                {
                    Name = parent.Name,
                    FullPath = parent.FullPath,
                    IsExpanded = true,
                    IsSelected = parent.IsSelected,
                    UsageType = parent.UsageType
                };

                // A matching parent brings in all its children, even those that don't match
                // themselves.
                if (parentMatches)
                {
                    // If parent matches, show all children
                    foreach (var child in parent.Children)
                    {
                        filteredParent.Children.Add(child);
                    }
                }
                else
                {
                    // Show only matching children
                    foreach (var child in matchingChildren)
                    {
                        filteredParent.Children.Add(child);
                    }
                }

                _filteredCategories.Add(filteredParent);
            }
        }
    }

    private void PickerButton_Click(object? sender, RoutedEventArgs e)
    {
        // Toggle the dropdown
        IsDropdownOpen = !IsDropdownOpen;
    }

    private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        FilterCategories();
    }

    private void SearchTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter closes the popup without changing the selection.
        if (e.Key == Key.Enter)
        {
            // Close the dropdown when pressing Enter
            IsDropdownOpen = false;
            e.Handled = true;
        }
        else if (e.Key == Key.Down && _filteredCategories.Count > 0)
        {
            // Select the first category item
            var firstGroup = _filteredCategories.First();
            // Because the accounts group is listed first when present, Down picks the first
            // account rather than the first category. Selection also closes the popup.
            if (firstGroup.Children.Count > 0 && firstGroup.IsExpanded)
            {
                SelectCategory(firstGroup.Children.First().FullPath);
            }
            else
            {
                // This is reached when the first group has no children or is collapsed, so the
                // group's own path is selected.
                SelectCategory(firstGroup.FullPath);
            }
            e.Handled = true;
        }
    }

    private void CategoryGroup_Click(object? sender, RoutedEventArgs e)
    {
        // Toggle expand/collapse on group click
        if (sender is Button btn && btn.Tag is CategoryItem item)
        {
            // A group with children only expands or collapses. A leaf group is selected directly.
            if (item.HasChildren)
            {
                item.IsExpanded = !item.IsExpanded;
            }
            else
            {
                SelectCategory(item.FullPath);
            }
        }
    }

    private void CategoryItem_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is CategoryItem item)
        {
            SelectCategory(item.FullPath);
        }
    }

    /// <summary>
    /// SelectedCategory is set first so the display text and checkmarks update before the popup
    /// closes. Clearing SearchText re-filters back to the full list for the next opening. The event
    /// fires last, after that state is settled.
    /// </summary>
    private void SelectCategory(string? categoryPath)
    {
        SelectedCategory = categoryPath;
        IsDropdownOpen = false;
        SearchText = string.Empty;

        // Raise event for parent views
        CategorySelected?.Invoke(this, categoryPath);
    }

    /// <summary>
    /// Clears the current selection.
    /// </summary>
    public void Clear()
    {
        // This does not close the popup and does not raise CategorySelected.
        SelectedCategory = null;
        SearchText = string.Empty;
    }
}
