/*
 * Builds, in code rather than markup, the visual tree for one payee's group in the
 * spending-by-payee report. The group is a clickable header row, the list of that payee's category
 * rows, and a thin separator. Every binding without an explicit source resolves against the
 * group's DataContext. The header, its chevron and the category list all key off the same
 * IsExpanded flag, so changing that flag collapses or expands the group and swaps the chevron
 * together.
 */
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
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
    /// <summary>
    /// Returns a vertical StackPanel holding the header, the category list and the separator, in
    /// that order, so the categories render directly under their header.
    /// </summary>
    private Control BuildPayeeGroup()
    {
        var group = new StackPanel();

        var header = new Border
        {
            Padding = new Thickness(8),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent
        };
        // A Binding with no path sets Tag to the whole DataContext, which lets the press handler
        // reach the group's data through the sender.
        header.Bind(Control.TagProperty, new Binding());
        // With handledEventsToo false, the handler does not run for presses that a child element
        // has already marked handled.
        header.AddHandler(InputElement.PointerPressedEvent, OnPayeeGroupHeaderPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        group.Children.Add(header);

        // Column layout: chevron (auto width), an 8-pixel gap, colour marker (auto), name (takes
        // all remaining width), total (120), percentage (80) and count (80), so the numeric
        // columns keep fixed widths on every row.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,120,80,80")
        };
        header.Child = headerGrid;

        // Both chevron icons sit in this one fixed-width panel, and their opposite visibility
        // bindings show exactly one at a time, so the column width never shifts.
        var chevron = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16
        };
        Grid.SetColumn(chevron, 0);
        headerGrid.Children.Add(chevron);

        var expandedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = 12
        };
        expandedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        expandedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
            new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 12
        };
        // The leading "!" negates the bound value, so this icon is visible only while the group is
        // collapsed.
        collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsExpanded"));
        collapsedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
            new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(collapsedIcon);

        var colorMarker = new Border
        {
            Width = 4,
            Height = 16,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(colorMarker, 2);
        var colorBrush = new SolidColorBrush();
        // The brush is not a visual, so colorMarker is passed as the anchor that supplies the
        // DataContext the Color path resolves against.
        colorBrush.Bind(SolidColorBrush.ColorProperty,
            new Binding("Color") { Converter = StringToColorConverter.Instance }, colorMarker);
        colorMarker.Background = colorBrush;
        headerGrid.Children.Add(colorMarker);

        var payeeName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(payeeName, 3);
        payeeName.Bind(TextBlock.TextProperty, new Binding("PayeeName"));
        payeeName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        headerGrid.Children.Add(payeeName);

        var total = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(total, 4);
        // The "C" format uses the current culture's currency formatting, so the symbol and
        // separators follow the user's locale.
        total.Bind(TextBlock.TextProperty, new Binding("Total") { StringFormat = "C" });
        total.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        total.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        headerGrid.Children.Add(total);

        var percentage = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(percentage, 5);
        // F1 keeps one decimal place, so a Percentage of 12.345 displays as 12.3%.
        percentage.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        percentage.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        headerGrid.Children.Add(percentage);

        var count = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(count, 6);
        count.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        count.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        headerGrid.Children.Add(count);

        // Item containers are stretched horizontally so each category row spans the full group
        // width and lines up with the header's columns.
        var categories = new ItemsControl
        {
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters =
                {
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
                }
            },
            ItemTemplate = new FuncDataTemplate<PayeeCategoryRowViewModel>((_, _) => BuildPayeeCategoryRow())
        };
        categories.Bind(ItemsControl.ItemsSourceProperty, new Binding("Categories"));
        // This binds to the same IsExpanded flag as the chevrons, so hiding the category list and
        // swapping the chevron icon happen together.
        categories.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        group.Children.Add(categories);

        var separator = new Border
        {
            Height = 1,
            Margin = new Thickness(0, 2, 0, 2)
        };
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        group.Children.Add(separator);

        return group;
    }
}
