/*
 * Builds, in code, the visual tree for one payee group in a spending report: a clickable header
 * row with a chevron, color swatch, payee name, total, percentage and transaction count, then a
 * list of category rows and a thin divider. Each displayed value is a binding by property name
 * against whatever data context the returned panel receives, so the builder keeps no state of its
 * own. The group's IsExpanded value drives both chevron icons and the category list together.
 * Header presses go to OnPayeeGroupHeaderPressed, and each category row comes from
 * BuildPayeeCategoryRow through a data template.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
    public SpendingByPayeeReport()
    {
        // Loads the XAML markup paired with this control into this instance.
        AvaloniaXamlLoader.Load(this);
    }

    private Control BuildPayeeGroup()
    {
        var group = new StackPanel();

        // The transparent background makes the whole padded header hit-testable; with no
        // background, only the text and icons inside would receive pointer presses.
        var header = new Border
        {
            Padding = new Thickness(8),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent
        };
        // A path-less binding puts the group's data context itself into Tag, so the bound item can
        // be reached from the header element.
        header[!TagProperty] = new Binding();
        // Direct plus Bubble routing delivers presses raised on the header itself and presses that
        // bubble up from its children, such as the payee name text.
        header.AddHandler(PointerPressedEvent, OnPayeeGroupHeaderPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        group.Children.Add(header);

        // Columns are the chevron, an 8-pixel gap, the swatch, the name taking the remaining
        // width, then fixed 120, 80 and 80 for total, percentage and count.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,120,80,80")
        };
        header.Child = headerGrid;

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
        expandedIcon[!IsVisibleProperty] = new Binding("IsExpanded");
        expandedIcon[!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        chevron.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 12
        };
        // The "!" prefix negates the bound value, so when IsExpanded is a boolean only one of the
        // two chevrons is visible at a time.
        collapsedIcon[!IsVisibleProperty] = new Binding("!IsExpanded");
        collapsedIcon[!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        chevron.Children.Add(collapsedIcon);

        var swatch = new Border
        {
            Width = 4,
            Height = 16,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(swatch, 2);
        var swatchBrush = new SolidColorBrush();
        // The brush is not a control, so the swatch is passed as the anchor whose data context
        // resolves "Color"; the converter turns that value into a Color.
        swatchBrush.Bind(SolidColorBrush.ColorProperty, new Binding("Color") { Converter = StringToColorConverter.Instance }, swatch);
        swatch.Background = swatchBrush;
        headerGrid.Children.Add(swatch);

        var payeeName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(payeeName, 3);
        payeeName[!TextBlock.TextProperty] = new Binding("PayeeName");
        payeeName[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        headerGrid.Children.Add(payeeName);

        var total = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(total, 4);
        // The "C" format uses the current culture's currency, for example 1234.5 shows as
        // "$1,234.50" under en-US.
        total[!TextBlock.TextProperty] = new Binding("Total") { StringFormat = "C" };
        total[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont");
        total[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        headerGrid.Children.Add(total);

        var percentage = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(percentage, 5);
        // One decimal place plus a percent sign, for example 12.36 shows as "12.4%".
        percentage[!TextBlock.TextProperty] = new Binding("Percentage") { StringFormat = "{0:F1}%" };
        percentage[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        headerGrid.Children.Add(percentage);

        var transactionCount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(transactionCount, 6);
        transactionCount[!TextBlock.TextProperty] = new Binding("TransactionCount");
        transactionCount[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        headerGrid.Children.Add(transactionCount);

        var categories = new ItemsControl
        {
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch) }
            },
            ItemTemplate = new FuncDataTemplate<PayeeCategoryRowViewModel>((_, _) => BuildPayeeCategoryRow())
        };
        categories[!ItemsControl.ItemsSourceProperty] = new Binding("Categories");
        // Categories share the IsExpanded binding with the chevrons, so collapsing hides the rows
        // and flips the icon together.
        categories[!IsVisibleProperty] = new Binding("IsExpanded");
        group.Children.Add(categories);

        var divider = new Border
        {
            Height = 1,
            Margin = new Thickness(0, 2, 0, 2)
        };
        // The divider's color is a dynamic resource, so it follows theme changes like the other
        // brushes.
        divider[!Border.BackgroundProperty] = new DynamicResourceExtension("BorderSubtleBrush");
        group.Children.Add(divider);

        return group;
    }
}
