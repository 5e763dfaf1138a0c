/*
 * Builds the category tree panel in code: it registers converters and border styles, then stacks a
 * search bar, a collapsible filter panel and a scrolling item list in a three-row grid. Controls
 * bind by path to the inherited data context for search text, filter choices, commands and the
 * filtered category list. The filter panel's visibility follows the filter toggle's checked state,
 * and a name scope created last registers the control and that toggle by name.
 */
using System;
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryTreeView : UserControl
{
    public static readonly StyledProperty<object?> ParentPageProperty =
        AvaloniaProperty.Register<CategoryTreeView, object?>(nameof(ParentPage));

    public object? ParentPage
    {
        get => GetValue(ParentPageProperty);
        set => SetValue(ParentPageProperty, value);
    }

    /// <summary>
    /// Styles added later take precedence, so the "selected" background and accent border override
    /// the transparent and hover backgrounds set on item borders.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "Root";

        Resources.Add("LevelToMarginConverter", new LevelToMarginConverter());
        Resources.Add("HasChildrenToFontWeightConverter", new HasChildrenToFontWeightConverter());
        Resources.Add("GreaterThanZeroConverter", new GreaterThanZeroConverter());
        Resources.Add("ResourceKeyToBrushConverter", new ResourceKeyToBrushConverter());

        Styles.Add(new Style(x => Selectors.Or(
            x.OfType<Border>().Name("ItemBorder"),
            x.OfType<Border>().Name("ChildItemBorder")))
        {
            Setters = { new Setter(Border.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => Selectors.Or(
            x.OfType<Border>().Name("ItemBorder").Class(":pointerover"),
            x.OfType<Border>().Name("ChildItemBorder").Class(":pointerover")))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")) }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("groupheader"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 6, 0, 2)),
                new Setter(Decorator.PaddingProperty, new Thickness(8))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("selected"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceSelectedBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("AccentPrimaryBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(3, 0, 0, 0))
            }
        });

        // Search bar
        var searchBox = new TextBox
        {
            Watermark = "Search categories...",
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 6, 8, 6)
        };
        Grid.SetColumn(searchBox, 0);
        searchBox.Bind(TextBox.TextProperty, new Binding("SearchText") { Mode = BindingMode.TwoWay });
        BindResource(searchBox, TemplatedControl.CornerRadiusProperty, "RadiusSmall");

        var clearSearchButton = new Button
        {
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(6),
            Background = Brushes.Transparent,
            Content = CreateIcon(Symbol.Dismiss, 14)
        };
        Grid.SetColumn(clearSearchButton, 1);
        clearSearchButton.Bind(Button.CommandProperty, new Binding("ClearSearchCommand"));
        clearSearchButton.Bind(IsVisibleProperty, new Binding("SearchText") { Converter = StringConverters.IsNotNullOrEmpty });

        var activeFilterDot = new Ellipse
        {
            Width = 6,
            Height = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, -2, -2, 0)
        };
        BindResource(activeFilterDot, Shape.FillProperty, "AccentPrimaryBrush");
        activeFilterDot.Bind(IsVisibleProperty, new Binding("HasActiveFilters"));

        var filterToggle = new ToggleButton
        {
            Name = "FilterToggle",
            Margin = new Thickness(4, 0, 0, 0),
            Padding = new Thickness(6),
            Background = Brushes.Transparent,
            Content = new Panel
            {
                Children =
                {
                    CreateIcon(Symbol.Filter, 14),
                    activeFilterDot
                }
            }
        };
        Grid.SetColumn(filterToggle, 2);
        ToolTip.SetTip(filterToggle, "Show filters");

        var groupByTypeToggle = new ToggleButton
        {
            Margin = new Thickness(4, 0, 0, 0),
            Padding = new Thickness(6),
            Background = Brushes.Transparent,
            Content = CreateIcon(Symbol.GroupList, 14)
        };
        Grid.SetColumn(groupByTypeToggle, 3);
        groupByTypeToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsGroupedByType") { Mode = BindingMode.TwoWay });
        ToolTip.SetTip(groupByTypeToggle, "Group by category type");

        var searchBar = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
                Children = { searchBox, clearSearchButton, filterToggle, groupByTypeToggle }
            }
        };
        Grid.SetRow(searchBar, 0);
        BindResource(searchBar, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(searchBar, Border.BorderBrushProperty, "BorderDefaultBrush");

        // Filter panel
        var filtersTitle = new TextBlock
        {
            Text = "FILTERS",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(filtersTitle, 0);
        BindResource(filtersTitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var clearFiltersButton = new Button
        {
            Content = "Clear",
            FontSize = 11,
            Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent
        };
        Grid.SetColumn(clearFiltersButton, 1);
        clearFiltersButton.Bind(Button.CommandProperty, new Binding("ClearFiltersCommand"));
        clearFiltersButton.Bind(IsVisibleProperty, new Binding("HasActiveFilters"));

        var filterPanel = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12, 8, 12, 8),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children = { filtersTitle, clearFiltersButton }
                    },
                    CreateFilterRow("Usage", CategoryManagerViewModel.UsageTypeFilterOptions, "FilterUsageType"),
                    CreateFilterRow("Sched C", CategoryManagerViewModel.YesNoFilterOptions, "FilterScheduleC"),
                    CreateFilterRow("Hidden", CategoryManagerViewModel.YesNoFilterOptions, "FilterHidden")
                }
            }
        };
        Grid.SetRow(filterPanel, 1);
        BindResource(filterPanel, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        BindResource(filterPanel, Border.BorderBrushProperty, "BorderDefaultBrush");
        filterPanel.Bind(IsVisibleProperty, new Binding("IsChecked") { Source = filterToggle });

        // Category tree
        var treeItems = new ItemsControl
        {
            Padding = new Thickness(4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ContextMenu = new ContextMenu
            {
                Items =
                {
                    CreateMenuItem("Expand All", "ExpandAllCommand", Symbol.ArrowExpand),
                    CreateMenuItem("Collapse All", "CollapseAllCommand", Symbol.ArrowCollapseAll),
                    CreateMenuItem("Invert", "InvertExpandedCommand", Symbol.ArrowSwap)
                }
            },
            ItemTemplate = new FuncDataTemplate<CategoryTreeItemViewModel>((item, scope) => BuildCategoryItem(item, scope), true)
        };
        treeItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredCategories"));

        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = treeItems
        };
        Grid.SetRow(scrollViewer, 2);

        var outerBorder = new Border
        {
            BorderThickness = new Thickness(1),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                Children = { searchBar, filterPanel, scrollViewer }
            }
        };
        BindResource(outerBorder, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(outerBorder, Border.BorderBrushProperty, "BorderDefaultBrush");
        BindResource(outerBorder, Border.CornerRadiusProperty, "RadiusMedium");

        Content = outerBorder;

        var nameScope = new NameScope();
        nameScope.Register("Root", this);
        nameScope.Register("FilterToggle", filterToggle);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds one filter row: a fixed 65-wide label beside a combo box that stretches to fill the
    /// rest of the row.
    /// </summary>
    private static Grid CreateFilterRow(string label, IEnumerable options, string selectionPath)
    {
        var labelBlock = new TextBlock
        {
            Text = label,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 65
        };
        Grid.SetColumn(labelBlock, 0);
        BindResource(labelBlock, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var comboBox = new ComboBox
        {
            ItemsSource = options,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(6, 3, 6, 3),
            FontSize = 12
        };
        Grid.SetColumn(comboBox, 1);
        // Two-way, so picking "Yes" writes that string to the view-model property, and resetting
        // the property there also updates the shown choice.
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectionPath) { Mode = BindingMode.TwoWay });

        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children = { labelBlock, comboBox }
        };
    }

    private static MenuItem CreateMenuItem(string header, string commandPath, Symbol symbol)
    {
        var menuItem = new MenuItem
        {
            Header = header,
            Icon = CreateIcon(symbol, 16)
        };
        // The command is resolved by path against the menu item's data context, not passed in
        // directly.
        menuItem.Bind(MenuItem.CommandProperty, new Binding(commandPath));
        return menuItem;
    }

    private static SymbolIcon CreateIcon(Symbol symbol, double fontSize) =>
        new SymbolIcon { Symbol = symbol, FontSize = fontSize };

    /// <summary>
    /// The value is looked up again whenever the resource under that key changes at runtime.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey) =>
        target.Bind(property, new DynamicResourceExtension(resourceKey));
}
