/*
 * Builds one row of the category tree in code. The row is a StackPanel that holds a clickable
 * header Border and an ItemsControl for its children. Every visual state comes from bindings
 * against the row's DataContext: visibility, selection class, expand icon, markers, name and
 * transaction count. Control returns to the view through the expand button's ToggleExpandedCommand
 * and through pointer presses on the border, which go to OnCategoryPointerPressed. Converters are
 * fetched with FindResource while the row is being built, so those resources must be reachable
 * from this control at that time.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaRa.Application;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Categories;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryTreeView : UserControl
{
    // The constructor and the row click handler are built from CategoryTreeView.axaml.cs.

    private Control BuildChildCategoryItem()
    {
        // Each row gets its own name scope, so every row can register the same "ChildItemBorder"
        // name without a clash.
        var nameScope = new NameScope();

        var root = new StackPanel();
        NameScope.SetNameScope(root, nameScope);
        // The "!" negates IsHidden, so a hidden category collapses its header and its whole child
        // list together.
        root.Bind(Visual.IsVisibleProperty, new Binding("!IsHidden"));

        var border = new Border
        {
            Name = "ChildItemBorder",
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(0, 1, 0, 1),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        root.Children.Add(border);
        nameScope.Register("ChildItemBorder", border);
        // The "selected" style class is added while IsSelected is true and removed when it turns
        // false; styles that target this class supply the highlight.
        border.BindClass("selected", new Binding("IsSelected"), null);
        border.Bind(Border.CornerRadiusProperty, border.GetResourceObservable("RadiusSmall"));
        // Handling both Direct and Bubble catches presses on the border itself and presses that
        // bubble up from its text children. The handler is not registered for handled events, so a
        // press that a child has already marked handled does not reach it.
        border.AddHandler(PointerPressedEvent, OnCategoryPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // Column 0 holds the expander or the spacer, column 1 the markers, column 2 the name,
        // which fills the remaining width, and column 3 the count.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
        border.Child = grid;

        // The expand button and indentSpacer share column 0 and have opposite HasChildren
        // visibility, so only one of them shows. Both are 24 wide and use the same Level margin,
        // so names line up on rows with and without children.
        var expandButton = new Button();
        grid.Children.Add(expandButton);
        Grid.SetColumn(expandButton, 0);
        expandButton.Bind(Button.CommandProperty, new Binding("ToggleExpandedCommand"));
        expandButton.Bind(Visual.IsVisibleProperty, new Binding("HasChildren"));
        expandButton.Width = 24;
        expandButton.Height = 24;
        expandButton.Padding = new Thickness(0);
        expandButton.Background = Brushes.Transparent;
        // If the resource is missing, the "as" cast yields null and the binding runs with no
        // converter.
        expandButton.Bind(Layoutable.MarginProperty, new Binding("Level")
        {
            Converter = this.FindResource("LevelToMarginConverter") as IValueConverter
        });

        var expandIcon = new SymbolIcon { FontSize = 12 };
        expandButton.Content = expandIcon;
        // The converter picks the glyph from IsExpanded, so the icon changes whenever the row
        // expands or collapses.
        expandIcon.Bind(SymbolIcon.SymbolProperty, new Binding("IsExpanded")
        {
            Converter = BoolToExpandIconConverter.Instance
        });

        var indentSpacer = new Border { Width = 24 };
        grid.Children.Add(indentSpacer);
        Grid.SetColumn(indentSpacer, 0);
        indentSpacer.Bind(Visual.IsVisibleProperty, new Binding("!HasChildren"));
        indentSpacer.Bind(Layoutable.MarginProperty, new Binding("Level")
        {
            Converter = this.FindResource("LevelToMarginConverter") as IValueConverter
        });

        var markerPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 6, 0)
        };
        grid.Children.Add(markerPanel);
        Grid.SetColumn(markerPanel, 1);

        var iconText = new TextBlock { FontSize = 14, VerticalAlignment = VerticalAlignment.Center };
        iconText.Bind(TextBlock.TextProperty, new Binding("Icon"));
        markerPanel.Children.Add(iconText);

        var businessDot = new Ellipse { Width = 6, Height = 6, VerticalAlignment = VerticalAlignment.Center };
        businessDot.Bind(Shape.FillProperty, businessDot.GetResourceObservable("AccentPrimaryBrush"));
        ToolTip.SetTip(businessDot, "Business");
        businessDot.Bind(Visual.IsVisibleProperty, new Binding("IsBusiness"));
        markerPanel.Children.Add(businessDot);

        var usageWarning = new TextBlock
        {
            Text = "⚠",
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        usageWarning.Bind(TextBlock.ForegroundProperty, usageWarning.GetResourceObservable("SemanticWarningBrush"));
        ToolTip.SetTip(usageWarning, "Usage type not set");
        usageWarning.Bind(Visual.IsVisibleProperty, new Binding("IsNotSet"));
        markerPanel.Children.Add(usageWarning);

        var namePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        grid.Children.Add(namePanel);
        Grid.SetColumn(namePanel, 2);

        // Trimming takes effect because the star-sized column 2 limits the name's width.
        var nameText = new TextBlock
        {
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextPrimaryBrush"));
        namePanel.Children.Add(nameText);

        var deductibleMarker = new TextBlock
        {
            Text = "🧾",
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        ToolTip.SetTip(deductibleMarker, "Schedule C Deductible");
        deductibleMarker.Bind(Visual.IsVisibleProperty, new Binding("IsTaxDeductible"));
        namePanel.Children.Add(deductibleMarker);

        var countText = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 4, 0)
        };
        grid.Children.Add(countText);
        Grid.SetColumn(countText, 3);
        countText.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        countText.Bind(TextBlock.ForegroundProperty, countText.GetResourceObservable("TextTertiaryBrush"));
        // A row with 0 transactions hides the count instead of showing "0".
        countText.Bind(Visual.IsVisibleProperty, new Binding("TransactionCount")
        {
            Converter = this.FindResource("GreaterThanZeroConverter") as IValueConverter
        });

        // The child list is added to root below the border, so children render under their parent
        // and disappear when IsExpanded is false.
        var childItems = new ItemsControl();
        root.Children.Add(childItems);
        childItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("Children"));
        childItems.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        // Both template arguments are ignored, and BuildNestedCategoryItem builds each child's
        // control, which receives the child item as its DataContext.
        childItems.ItemTemplate = new FuncDataTemplate<CategoryTreeItemViewModel>((_, _) => BuildNestedCategoryItem());

        return root;
    }
}
