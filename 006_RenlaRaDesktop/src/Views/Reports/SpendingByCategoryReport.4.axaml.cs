/*
 * Builds in code the visual tree for one category group in the spending-by-category report, with
 * every binding resolved against the DataContext that the host item supplies. A clickable header
 * shows an expand chevron, a colour bar, the name, the total, the percentage and the transaction
 * count. Below it sits the subcategory list, which shows only while IsExpanded is true, and then a
 * thin separator. Pressing the header calls OnCategoryGroupHeaderPressed, and each subcategory row
 * comes from BuildSubcategoryDetailRow.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport
{
    /// <summary>
    /// Returns a fresh tree on each call, so each item gets its own controls.
    /// </summary>
    private Control BuildCategoryGroup()
    {
        var root = new StackPanel();

        var header = new Border
        {
            Padding = new Thickness(8),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent
        };
        // A path-less Binding puts the DataContext object itself into Tag, so the press handler
        // can tell which group was clicked.
        header.Bind(Control.TagProperty, new Binding());
        // Bubble routing also catches presses that start on the child text blocks and icons inside
        // the border.
        header.AddHandler(InputElement.PointerPressedEvent, OnCategoryGroupHeaderPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        root.Children.Add(header);

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,120,80,80")
        };
        header.Child = headerGrid;

        var chevronPanel = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16
        };
        Grid.SetColumn(chevronPanel, 0);

        var expandedIcon = new SymbolIcon { Symbol = Symbol.ChevronDown, FontSize = 12 };
        // This icon and the next are bound to IsExpanded and its negation, so only one chevron
        // shows at a time.
        expandedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        expandedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevronPanel.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon { Symbol = Symbol.ChevronRight, FontSize = 12 };
        collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsExpanded"));
        collapsedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevronPanel.Children.Add(collapsedIcon);

        headerGrid.Children.Add(chevronPanel);

        var colorBar = new Border
        {
            Width = 4,
            Height = 16,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(colorBar, 2);
        var colorBrush = new SolidColorBrush();
        // The brush is not part of the visual tree, so colorBar is passed as the anchor that
        // supplies the DataContext. The converter turns the CategoryColor string into a Color.
        colorBrush.Bind(SolidColorBrush.ColorProperty,
            new Binding("CategoryColor") { Converter = StringToColorConverter.Instance }, colorBar);
        colorBar.Background = colorBrush;
        headerGrid.Children.Add(colorBar);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(nameText, 3);
        nameText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        headerGrid.Children.Add(nameText);

        var amountText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(amountText, 4);
        // "C" formats the total as currency using the current culture.
        amountText.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { StringFormat = "C" });
        amountText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        headerGrid.Children.Add(amountText);

        var percentageText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(percentageText, 5);
        // The value is printed as is with a percent sign appended, with no scaling by 100, so
        // 12.345 shows as "12.3%".
        percentageText.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        percentageText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        headerGrid.Children.Add(percentageText);

        var countText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(countText, 6);
        countText.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        countText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        headerGrid.Children.Add(countText);

        var subcategoryList = new ItemsControl();
        subcategoryList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Subcategories"));
        // Uses the same IsExpanded flag as the chevrons, so the list and the arrow stay in step.
        subcategoryList.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        // Stretching each item container lets the subcategory rows fill the full width, so their
        // columns line up with the header.
        var containerTheme = new ControlTheme { TargetType = typeof(ContentPresenter) };
        containerTheme.Add(new Setter
        {
            Property = Layoutable.HorizontalAlignmentProperty,
            Value = HorizontalAlignment.Stretch
        });
        subcategoryList.ItemContainerTheme = containerTheme;
        subcategoryList.ItemTemplate = new FuncDataTemplate<SubcategoryDetailRowViewModel>(
            (_, _) => BuildSubcategoryDetailRow());
        root.Children.Add(subcategoryList);

        var separator = new Border
        {
            Height = 1,
            Margin = new Thickness(0, 2, 0, 2)
        };
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        root.Children.Add(separator);

        return root;
    }
}
