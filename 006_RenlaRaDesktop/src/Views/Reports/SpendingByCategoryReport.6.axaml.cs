/*
 * Builds, in code rather than markup, the visual tree for one expandable category group in the
 * spending-by-category report, and handles clicks on its header. BuildCategoryGroup returns a
 * header row, a list of subcategory rows and a separator, all bound by name to properties of
 * whatever row object becomes its DataContext. Pressing the header reaches
 * OnCategoryGroupHeaderPressed, which finds the row by name in the report view model and runs its
 * toggle command. The resulting IsExpanded change then flips the chevrons and shows or hides the
 * subcategory list through bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;
using System.Linq;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    /// <summary>
    /// Works through the control's own DataContext, not the pressed row's: the header's Tag carries
    /// the category name, and the row is looked up again in vm.Categories. Nothing happens if the
    /// DataContext is another type, the sender has no string Tag, or no row matches.
    /// </summary>
    private void OnCategoryGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is SpendingByCategoryViewModel vm && sender is Control { Tag: string tag })
        {
            // Matching is by name, so if two rows share a CategoryName, the first one is toggled
            // whichever of their headers was pressed.
            var row = vm.Categories.FirstOrDefault(c => c.CategoryName == tag);
            row?.ToggleExpansionCommand.Execute(null);
        }
    }

    private Control BuildCategoryGroup()
    {
        var root = new StackPanel();

        // Clickable header row
        var header = new Border
        {
            Padding = new Thickness(8),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        };
        // The header's Tag is bound to the row's CategoryName, the string the pressed handler
        // matches on.
        header[!Control.TagProperty] = new Binding("CategoryName");
        // PointerPressed only fires where the header is hit-tested, and the fully transparent
        // Background (alpha 00) set above makes the whole padded area clickable, gaps included,
        // not just the drawn text and icons.
        header.PointerPressed += OnCategoryGroupHeaderPressed;

        // Columns: 0 chevrons, 1 a fixed 8-pixel gap, 2 colour bar, 3 name taking the remaining
        // width, 4 amount at 120, then 5 and 6 the two percentages at 80 each.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,120,80,80"),
        };

        // Expand / collapse chevrons
        var chevrons = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16,
        };
        Grid.SetColumn(chevrons, 0);

        // Both chevrons share one Panel cell; binding one to IsExpanded and the other to its
        // negation keeps exactly one visible.
        var expandedIcon = new SymbolIcon
        {
            Symbol = FluentIcons.Common.Symbol.ChevronDown,
            FontSize = 12,
        };
        expandedIcon[!Visual.IsVisibleProperty] = new Binding("IsExpanded");
        // A resource observable, rather than a one-time lookup, lets the brush follow later
        // changes to TextSecondaryBrush, such as a theme switch.
        expandedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, expandedIcon.GetResourceObservable("TextSecondaryBrush"));
        chevrons.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon
        {
            Symbol = FluentIcons.Common.Symbol.ChevronRight,
            FontSize = 12,
        };
        collapsedIcon[!Visual.IsVisibleProperty] = new Binding("!IsExpanded");
        collapsedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, collapsedIcon.GetResourceObservable("TextSecondaryBrush"));
        chevrons.Children.Add(collapsedIcon);

        grid.Children.Add(chevrons);

        // Category colour marker
        var colorBar = new Border
        {
            Width = 4,
            Height = 16,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(colorBar, 2);
        var colorBrush = new SolidColorBrush();
        // A brush is not a control and has no DataContext of its own, so colorBar is passed as the
        // anchor that resolves the Color binding; the converter turns the row's string into a
        // Color.
        colorBrush.Bind(SolidColorBrush.ColorProperty, new Binding("Color") { Converter = StringToColorConverter.Instance }, colorBar);
        colorBar.Background = colorBrush;
        grid.Children.Add(colorBar);

        // Category name
        var name = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(name, 3);
        name[!TextBlock.TextProperty] = new Binding("CategoryName");
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("TextPrimaryBrush"));
        grid.Children.Add(name);

        // This month's amount
        var spent = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(spent, 4);
        // "C" uses the current culture's currency pattern, e.g. 1234.5 shows as $1,234.50 under
        // en-US.
        spent[!TextBlock.TextProperty] = new Binding("ThisMonthSpent") { StringFormat = "C" };
        spent.Bind(TextBlock.FontFamilyProperty, spent.GetResourceObservable("MonospaceFont"));
        spent.Bind(TextBlock.ForegroundProperty, spent.GetResourceObservable("TextPrimaryBrush"));
        grid.Children.Add(spent);

        // This month's share
        var thisMonthPercent = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(thisMonthPercent, 5);
        // One decimal place, e.g. 12.345 shows as 12.3%.
        thisMonthPercent[!TextBlock.TextProperty] = new Binding("ThisMonthPercent") { StringFormat = "{0:F1}%" };
        thisMonthPercent.Bind(TextBlock.ForegroundProperty, thisMonthPercent.GetResourceObservable("TextSecondaryBrush"));
        grid.Children.Add(thisMonthPercent);

        // Last month's share
        var lastMonthPercent = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(lastMonthPercent, 6);
        lastMonthPercent[!TextBlock.TextProperty] = new Binding("LastMonthPercent");
        lastMonthPercent.Bind(TextBlock.ForegroundProperty, lastMonthPercent.GetResourceObservable("TextSecondaryBrush"));
        grid.Children.Add(lastMonthPercent);

        header.Child = grid;
        root.Children.Add(header);

        // Subcategory rows
        var itemContainerTheme = new ControlTheme(typeof(ContentPresenter));
        // Stretching each item's ContentPresenter lets subcategory rows span the full width
        // instead of shrinking to their content.
        itemContainerTheme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));

        // The template builds a fresh row control for each item in Subcategories.
        var subcategories = new ItemsControl
        {
            ItemContainerTheme = itemContainerTheme,
            ItemTemplate = new FuncDataTemplate<SubcategoryDetailRowViewModel>((_, _) => BuildSubcategoryRow()),
        };
        subcategories[!ItemsControl.ItemsSourceProperty] = new Binding("Subcategories");
        // When collapsed, the list is hidden and drops out of layout, so the separator moves up
        // under the header.
        subcategories[!Visual.IsVisibleProperty] = new Binding("IsExpanded");
        root.Children.Add(subcategories);

        // Separator
        var separator = new Border
        {
            Height = 1,
            Margin = new Thickness(0, 2, 0, 2),
        };
        // A 1-pixel line with 2 pixels of margin above and below closes each group.
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("BorderSubtleBrush"));
        root.Children.Add(separator);

        return root;
    }
}
