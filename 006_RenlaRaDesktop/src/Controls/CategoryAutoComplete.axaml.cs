/*
 * Wraps an AutoCompleteBox named "AutoComplete" so that a nullable category id can be bound
 * two-way and kept in step with the box's selected item. A new SelectedCategoryId, a replaced
 * Categories collection or an edit to that collection pushes the matching item into the box. A
 * pick in the box writes the id back and raises SelectionChanged. The shared _isSyncing flag stops
 * each direction from echoing back into the other.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryAutoComplete : UserControl
{
    /// <summary>
    /// Two-way by default, so a binding on this property receives the id the user picks in the box.
    /// </summary>
    public static readonly StyledProperty<Guid?> SelectedCategoryIdProperty =
        AvaloniaProperty.Register<CategoryAutoComplete, Guid?>(nameof(SelectedCategoryId), null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public Guid? SelectedCategoryId
    {
        get => GetValue(SelectedCategoryIdProperty);
        set => SetValue(SelectedCategoryIdProperty, value);
    }

    public static readonly DirectProperty<CategoryAutoComplete, ObservableCollection<CategoryLookupItemWrapper>> CategoriesProperty =
        AvaloniaProperty.RegisterDirect<CategoryAutoComplete, ObservableCollection<CategoryLookupItemWrapper>>(
            nameof(Categories), o => o.Categories, (o, v) => o.Categories = v);

    /// <summary>
    /// Starts empty, with its CollectionChanged handler attached in the constructor; when the
    /// property is replaced, OnPropertyChanged moves the handler to the new collection.
    /// </summary>
    private ObservableCollection<CategoryLookupItemWrapper> _categories = new();
    public ObservableCollection<CategoryLookupItemWrapper> Categories
    {
        get => _categories;
        set => SetAndRaise(CategoriesProperty, ref _categories, value);
    }

    public static readonly StyledProperty<string> WatermarkProperty =
        AvaloniaProperty.Register<CategoryAutoComplete, string>(nameof(Watermark), "Search categories...");

    public string Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public static readonly StyledProperty<bool> IncludeNoCategoryOptionProperty =
        AvaloniaProperty.Register<CategoryAutoComplete, bool>(nameof(IncludeNoCategoryOption), true);

    public bool IncludeNoCategoryOption
    {
        get => GetValue(IncludeNoCategoryOptionProperty);
        set => SetValue(IncludeNoCategoryOptionProperty, value);
    }

    public event EventHandler<Guid?>? SelectionChanged;

    public CategoryAutoComplete()
    {
        InitializeComponent();
        _categories.CollectionChanged += Categories_CollectionChanged;
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Reapplies the id at load, because earlier syncs return early if the inner box cannot be
        // found yet.
        SyncSelectionToControl();
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        // Skipped while _isSyncing, so the id written by AutoComplete_SelectionChanged does not
        // push the same selection back into the box.
        if (change.Property == SelectedCategoryIdProperty && !_isSyncing)
        {
            SyncSelectionToControl();
        }
        else if (change.Property == CategoriesProperty)
        {
            if (change.OldValue is ObservableCollection<CategoryLookupItemWrapper> oldItems)
                oldItems.CollectionChanged -= Categories_CollectionChanged;
            if (change.NewValue is ObservableCollection<CategoryLookupItemWrapper> newItems)
                newItems.CollectionChanged += Categories_CollectionChanged;
            // Items that arrive after the id was set may now contain its match; a null id needs no
            // lookup here.
            if (SelectedCategoryId != null) SyncSelectionToControl();
        }
    }

    private void Categories_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (SelectedCategoryId != null) SyncSelectionToControl();
    }

    private bool _isSyncing;

    private void SyncSelectionToControl()
    {
        if (_isSyncing) return;
        var auto = this.FindControl<Avalonia.Controls.AutoCompleteBox>("AutoComplete");
        if (auto == null) return;

        _isSyncing = true;
        try
        {
            var targetId = SelectedCategoryId;
            // A null id clears the typed text as well as the selection, so no stale search text
            // remains.
            if (targetId == null)
            {
                if (auto.SelectedItem != null) auto.SelectedItem = null;
                auto.Text = string.Empty;
                return;
            }

            // With no match the box is left as it is; for example, an id set before the categories
            // load waits for the next collection change to retry.
            var item = _categories.FirstOrDefault(c => c.Id == targetId);
            // Re-setting the same instance would raise a needless selection event.
            if (item != null && !ReferenceEquals(auto.SelectedItem, item))
            {
                auto.SelectedItem = item;
            }
        }
        finally
        {
            _isSyncing = false;
        }
    }

    private void AutoComplete_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Ignores the selection event raised when SyncSelectionToControl sets SelectedItem itself.
        if (_isSyncing) return;
        // An empty selection, or an item that is not a wrapper, yields a null id, so clearing the
        // box clears SelectedCategoryId.
        var wrapper = (sender as AutoCompleteBox)?.SelectedItem as CategoryLookupItemWrapper;
        var selectedId = wrapper?.Id;
        if (selectedId != SelectedCategoryId)
        {
            _isSyncing = true;
            try
            {
                SelectedCategoryId = selectedId;
                SelectionChanged?.Invoke(this, selectedId);
            }
            finally
            {
                _isSyncing = false;
            }
        }
    }

    public void Clear()
    {
        // The property change runs through OnPropertyChanged, which clears the box's selection and
        // text.
        SelectedCategoryId = null;
    }
}

public class CategoryLookupItemWrapper
{
    public Guid? Id { get; }
    public string Name { get; }
    public string DisplayName { get; }
    public string? TypeLabel { get; }
    public bool HasTypeLabel => !string.IsNullOrEmpty(TypeLabel);

    public CategoryLookupItemWrapper(Guid? id, string name, string? typeLabel)
    {
        Id = id;
        Name = name;
        DisplayName = name;
        TypeLabel = typeLabel;
    }

    /// <summary>
    /// The box shows and filters an item by this text when it has no other member or template for
    /// the item.
    /// </summary>
    public override string ToString() => DisplayName;
}
