/*
 * Provides a typeable category picker: a hierarchical Categories collection is flattened into
 * FlatCategories, and the CategoryAutoComplete box searches it with a case-insensitive filter over
 * each item's FullPath and Name. Choosing an item, pressing Enter or Tab, or calling CommitValue
 * all lead to CommitSelection. CommitSelection writes the display text plus either a category id
 * or a transfer account id into two-way bound properties. The _isUpdatingFromSelection flag,
 * shared by CommitSelection and OnPropertyChanged, stops a committed value from being written back
 * into the box's text a second time. The flat list is rebuilt whenever Categories is replaced or
 * its collection changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace RenlaRa.Desktop.Controls;

public partial class InlineCategorySelector : UserControl
{
    // ========================================================================
    // StyledProperties - All use BindingMode.TwoWay for consistent binding
    // ========================================================================

    public static readonly StyledProperty<string?> SelectedCategoryProperty =
        AvaloniaProperty.Register<InlineCategorySelector, string?>(
            nameof(SelectedCategory),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Holds the chosen category's Id; CommitSelection nulls it when a transfer item is chosen, so
    /// after a commit at most one of this and SelectedTransferAccountId is non-null.
    /// </summary>
    public static readonly StyledProperty<Guid?> SelectedCategoryIdProperty =
        AvaloniaProperty.Register<InlineCategorySelector, Guid?>(
            nameof(SelectedCategoryId),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<Guid?> SelectedTransferAccountIdProperty =
        AvaloniaProperty.Register<InlineCategorySelector, Guid?>(
            nameof(SelectedTransferAccountId),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Set by CommitSelection from the chosen item's IsTransfer flag, telling bindings which of the
    /// two id properties carries the selection.
    /// </summary>
    public static readonly StyledProperty<bool> IsTransferProperty =
        AvaloniaProperty.Register<InlineCategorySelector, bool>(
            nameof(IsTransfer),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

    public static readonly DirectProperty<InlineCategorySelector, ObservableCollection<CategoryItem>?> CategoriesProperty =
        AvaloniaProperty.RegisterDirect<InlineCategorySelector, ObservableCollection<CategoryItem>?>(
            nameof(Categories),
            o => o.Categories,
            (o, v) => o.Categories = v);

    /// <summary>
    /// Registered without a setter, so bindings can only read it; BuildFlatCategories clears and
    /// refills the same instance rather than replacing it.
    /// </summary>
    public static readonly DirectProperty<InlineCategorySelector, ObservableCollection<CategoryItem>> FlatCategoriesProperty =
        AvaloniaProperty.RegisterDirect<InlineCategorySelector, ObservableCollection<CategoryItem>>(
            nameof(FlatCategories),
            o => o.FlatCategories);

    // ========================================================================
    // Backing Fields
    // ========================================================================

    private ObservableCollection<CategoryItem>? _categories = new();
    private ObservableCollection<CategoryItem> _flatCategories = new();
    /// <summary>
    /// True only while CommitSelection runs; OnPropertyChanged checks it and skips pushing
    /// SelectedCategory into the box, because CommitSelection writes that text itself right
    /// afterwards.
    /// </summary>
    private bool _isUpdatingFromSelection;

    // ========================================================================
    // Properties
    // ========================================================================

    public string? SelectedCategory
    {
        get => GetValue(SelectedCategoryProperty);
        set => SetValue(SelectedCategoryProperty, value);
    }

    public Guid? SelectedCategoryId
    {
        get => GetValue(SelectedCategoryIdProperty);
        set => SetValue(SelectedCategoryIdProperty, value);
    }

    public Guid? SelectedTransferAccountId
    {
        get => GetValue(SelectedTransferAccountIdProperty);
        set => SetValue(SelectedTransferAccountIdProperty, value);
    }

    public bool IsTransfer
    {
        get => GetValue(IsTransferProperty);
        set => SetValue(IsTransferProperty, value);
    }

    /// <summary>
    /// Hierarchical categories for parent-children structure; the source of FlatCategories.
    /// </summary>
    public ObservableCollection<CategoryItem>? Categories
    {
        get => _categories;
        set
        {
            // A null assignment is ignored, so the current collection, its CollectionChanged
            // subscription and the flat list all stay as they were.
            if (value != null)
            {
                if (_categories != null)
                {
                    // Unsubscribing first keeps a replaced collection from rebuilding this
                    // control's flat list. Reassigning the same collection still leaves exactly
                    // one subscription.
                    _categories.CollectionChanged -= OnCategoriesCollectionChanged;
                }
                SetAndRaise(CategoriesProperty, ref _categories, value);
                _categories.CollectionChanged += OnCategoriesCollectionChanged;
                BuildFlatCategories();
            }
        }
    }

    /// <summary>
    /// Flat list of all categories and subcategories for autocomplete.
    /// </summary>
    public ObservableCollection<CategoryItem> FlatCategories
    {
        get => _flatCategories;
        private set => SetAndRaise(FlatCategoriesProperty, ref _flatCategories, value);
    }

    public InlineCategorySelector()
    {
        InitializeComponent();
        // Both handlers try to install ItemFilter. The attach handler only sets it if it is still
        // null, so whichever finds the box first wins.
        Initialized += OnInitialized;
        AttachedToVisualTree += OnAttachedToVisualTree;
    }

    private void OnInitialized(object? sender, System.EventArgs e)
    {
        var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
        if (autoComplete != null)
        {
            // Keeps an item when the lowered search text occurs in its lowered FullPath or Name.
            // For example, "OC" becomes "oc", which is found inside Name "groceries", so the item
            // stays. Empty search text keeps every CategoryItem, and any other item type is
            // dropped.
            autoComplete.ItemFilter = (string? searchText, object? item) =>
            {
                if (item is not CategoryItem categoryItem) return false;
                if (string.IsNullOrEmpty(searchText)) return true;

                var searchLower = searchText.ToLowerInvariant();
                var pathLower = categoryItem.FullPath?.ToLowerInvariant() ?? "";
                var nameLower = categoryItem.Name?.ToLowerInvariant() ?? "";

                return pathLower.StartsWith(searchLower) ||
                       nameLower.StartsWith(searchLower) ||
                       pathLower.Contains(searchLower) ||
                       nameLower.Contains(searchLower);
            };
        }
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Ensure the AutoCompleteBox is configured correctly when attached to visual tree
        var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
        if (autoComplete == null) return;

        if (autoComplete.ItemFilter == null)
        {
            autoComplete.ItemFilter = (string? searchText, object? item) =>
            {
                if (item is not CategoryItem categoryItem) return false;
                if (string.IsNullOrEmpty(searchText)) return true;

                var searchLower = searchText.ToLowerInvariant();
                var pathLower = categoryItem.FullPath?.ToLowerInvariant() ?? "";
                var nameLower = categoryItem.Name?.ToLowerInvariant() ?? "";

                return pathLower.StartsWith(searchLower) ||
                       nameLower.StartsWith(searchLower) ||
                       pathLower.Contains(searchLower) ||
                       nameLower.Contains(searchLower);
            };
        }

        // Set the selected value if available
        if (!string.IsNullOrEmpty(SelectedCategory))
        {
            // Shows the current selection when the control appears. An empty SelectedCategory
            // leaves the box's existing text untouched.
            autoComplete.Text = SelectedCategory;
        }

        // Force refresh of FlatCategories to ensure items are populated
        if (_flatCategories.Count == 0 && _categories.Count > 0)
        {
            // Rebuilds only when the flat list is empty while the source has items, so items that
            // arrived before the list was filled are still offered.
            BuildFlatCategories();
        }

        // Pre-focus the AutoCompleteBox
        Dispatcher.UIThread.Post(() =>
        {
            // Posting at Render priority defers the focus call until the dispatcher reaches that
            // priority, after the attach handler has returned.
            autoComplete.Focus();
        }, DispatcherPriority.Render);
    }

    private void OnCategoriesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Any add, remove, replace or reset in Categories rebuilds the whole flat list rather than
        // patching it.
        BuildFlatCategories();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Changes to SelectedCategory made from outside, such as by a bound view model, are
        // mirrored into the box's text, with null shown as empty. Text is only pushed once a
        // filter is installed. Changes from CommitSelection are skipped through the flag.
        if (change.Property == SelectedCategoryProperty && !_isUpdatingFromSelection)
        {
            var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
            if (autoComplete != null && autoComplete.ItemFilter != null)
            {
                autoComplete.Text = SelectedCategory ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Build flat list of categories and subcategories for autocomplete filtering.
    /// </summary>
    private void BuildFlatCategories()
    {
        // Ensure ItemFilter is set before building categories
        EnsureItemFilterSet();

        // Clearing in place keeps the same instance, so bindings to FlatCategories receive change
        // notifications instead of needing a new object.
        _flatCategories.Clear();

        if (_categories == null) return;

        foreach (var category in _categories)
        {
            if (category == null) continue; // Skip null categories

            // Add main category, except an id-less group that only holds children
            if (category.Id != null || category.Children.Count == 0)
            {
                // Example: a top-level item with a null Id and two children contributes only the
                // two children. With an Id, it contributes three entries, itself first.
                _flatCategories.Add(category);
            }

            // Add subcategories
            foreach (var subcategory in category.Children)
            {
                if (subcategory == null) continue; // Skip null subcategories
                // Only one level is flattened; children of a subcategory are not added.
                _flatCategories.Add(subcategory);
            }
        }
    }

    /// <summary>
    /// Down opens a closed dropdown. Enter and Tab commit the highlighted item, or else the best
    /// text match. Escape restores the last committed text.
    /// </summary>
    private void CategoryAutoComplete_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete) return;

        if (e.Key == Key.Down && !autoComplete.IsDropDownOpen)
        {
            autoComplete.IsDropDownOpen = true;
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Enter || e.Key == Key.Tab)
        {
            if (autoComplete.SelectedItem is CategoryItem selectedItem)
            {
                CommitSelection(selectedItem);
            }
            else if (!string.IsNullOrEmpty(autoComplete.Text))
            {
                // With no highlighted item, the typed text is resolved through FindBestMatch. If
                // nothing matches, the previous selection and the typed text both stay as they
                // are.
                var matched = FindBestMatch(autoComplete.Text);
                if (matched != null)
                {
                    CommitSelection(matched);
                }
            }

            // Tab is left unhandled so focus still moves on after the commit, while Enter is
            // marked handled and goes no further.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }
        else if (e.Key == Key.Escape)
        {
            // Discards typing by restoring the last committed display text, or empty if nothing
            // was committed.
            autoComplete.Text = SelectedCategory ?? string.Empty;
            autoComplete.IsDropDownOpen = false;
            e.Handled = true;
        }
    }

    private void CategoryAutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only the first added item is committed. A selection cleared to nothing adds no items and
        // changes nothing.
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is CategoryItem selectedCategory)
        {
            CommitSelection(selectedCategory);
        }
    }

    private void CategoryAutoComplete_Populating(object? sender, PopulatingEventArgs e)
    {
        // Leaving Cancel false lets the box populate suggestions itself from its items and
        // ItemFilter.
        e.Cancel = false;
    }

    private void CategoryAutoComplete_TextChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e)
    {
        if (sender is not AutoCompleteBox autoComplete) return;

        // Ensure FlatCategories is populated
        if (_flatCategories.Count == 0 && _categories.Count > 0)
        {
            // Same lazy-rebuild guard as in the attach handler, so suggestions exist when the user
            // starts typing.
            BuildFlatCategories();
        }
    }

    private void CommitSelection(CategoryItem category)
    {
        if (category == null) return;

        // The finally block resets the flag even if a property setter or a binding reacting to it
        // throws, so later outside changes are still mirrored.
        _isUpdatingFromSelection = true;
        try
        {
            // FullPath is preferred, falling back to Name and then to empty. The same string
            // becomes both SelectedCategory and the box text.
            var displayText = category.FullPath ?? category.Name ?? string.Empty;
            SelectedCategory = displayText;

            if (category.IsTransfer)
            {
                // A transfer item carries no category id; its TransferAccountId is passed through
                // as-is, even when null.
                SelectedCategoryId = null;
                SelectedTransferAccountId = category.TransferAccountId;
                IsTransfer = true;
            }
            else
            {
                SelectedCategoryId = category.Id;
                SelectedTransferAccountId = null;
                IsTransfer = false;
            }

            var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
            if (autoComplete != null)
            {
                // The text has to be written here directly, because the flag suppressed the
                // OnPropertyChanged path that would otherwise sync it.
                autoComplete.Text = displayText;
            }
        }
        finally
        {
            _isUpdatingFromSelection = false;
        }
    }

    /// <summary>
    /// Tries three passes in order of strictness: exact equality, then prefix, then substring, all
    /// on lowered FullPath or Name. Each pass returns its first hit in flat-list order. Example:
    /// for "car", with Name "Car Insurance" listed before "Car", the exact pass returns "Car".
    /// Whitespace-only text returns null.
    /// </summary>
    private CategoryItem? FindBestMatch(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        var textLower = text.ToLowerInvariant();

        // Exact match
        var exactMatch = _flatCategories.FirstOrDefault(c =>
            c.FullPath?.ToLowerInvariant() == textLower ||
            c.Name?.ToLowerInvariant() == textLower);
        if (exactMatch != null) return exactMatch;

        // Starts with
        var startsWithMatch = _flatCategories.FirstOrDefault(c =>
            (c.FullPath?.ToLowerInvariant().StartsWith(textLower) ?? false) ||
            (c.Name?.ToLowerInvariant().StartsWith(textLower) ?? false));
        if (startsWithMatch != null) return startsWithMatch;

        // Contains
        return _flatCategories.FirstOrDefault(c =>
            (c.FullPath?.ToLowerInvariant().Contains(textLower) ?? false) ||
            (c.Name?.ToLowerInvariant().Contains(textLower) ?? false));
    }

    /// <summary>
    /// Installs the same filter as the lifecycle handlers when none is set yet, so a rebuild
    /// triggered early, as from the Categories setter, still leaves the box filtering.
    /// </summary>
    private void EnsureItemFilterSet()
    {
        var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
        if (autoComplete != null && autoComplete.ItemFilter == null)
        {
            // Set the filter to match path-based filtering
            autoComplete.ItemFilter = (string? searchText, object? item) =>
            {
                if (item is not CategoryItem categoryItem) return false;
                if (string.IsNullOrEmpty(searchText)) return true;

                var searchLower = searchText.ToLowerInvariant();
                var pathLower = categoryItem.FullPath?.ToLowerInvariant() ?? "";
                var nameLower = categoryItem.Name?.ToLowerInvariant() ?? "";

                return pathLower.StartsWith(searchLower) ||
                       nameLower.StartsWith(searchLower) ||
                       pathLower.Contains(searchLower) ||
                       nameLower.Contains(searchLower);
            };
        }
    }

    /// <summary>
    /// Lets a host move focus into the box; does nothing when the named box cannot be found.
    /// </summary>
    public void FocusInput()
    {
        var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
        autoComplete?.Focus();
    }

    /// <summary>
    /// Lets a host commit without a key press, using the same resolution as Enter and Tab: the
    /// highlighted item first, then the best match for the typed text.
    /// </summary>
    public void CommitValue()
    {
        var autoComplete = this.FindControl<AutoCompleteBox>("CategoryAutoComplete");
        if (autoComplete == null) return;

        if (autoComplete.SelectedItem is CategoryItem selectedItem)
        {
            CommitSelection(selectedItem);
        }
        else if (!string.IsNullOrEmpty(autoComplete.Text))
        {
            var matched = FindBestMatch(autoComplete.Text);
            if (matched != null)
            {
                CommitSelection(matched);
            }
        }
    }
}
