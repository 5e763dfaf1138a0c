/*
 * Builds, in code, the visual tree for one category in the spending-by-payee report: a clickable
 * header row with a list of its transactions below. Each element binds to the category's data
 * context by property name, so the control shows whatever object it is given as DataContext. The
 * header's Tag holds that same object, and presses on the header go to OnCategoryRowPressed. The
 * transactions list and the chevron icons both follow IsExpanded, so changing that one value shows
 * or hides the rows and swaps the icon.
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
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
    /// <summary>
    /// Returns a vertical StackPanel with the header first and the transactions list second. It
    /// keeps no field references to the controls it creates, so all display state comes through
    /// bindings.
    /// </summary>
    private Control BuildCategoryGroup()
    {
        var panel = new StackPanel();

        // The background is fully transparent (alpha 0 in the ARGB value) but not null, so the
        // whole padded area is hit-testable. A press anywhere in the row reaches the handler, not
        // only a press on text or icons.
        var header = new Border
        {
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(28, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        };
        // An empty Binding yields the DataContext itself, so the press handler can get the
        // category from the sender's Tag.
        header.Bind(Control.TagProperty, new Binding());
        // Direct plus Bubble routing lets the handler receive presses that start on the child text
        // blocks and icons and bubble up to the border.
        header.AddHandler(InputElement.PointerPressedEvent, OnCategoryRowPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        header.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        header.BorderThickness = new Thickness(0, 0, 0, 1);
        panel.Children.Add(header);

        // The chevron column sizes to its content and the name column takes the leftover width.
        // Amount, percent and count get fixed widths of 120, 80 and 80.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,120,80,80"),
        };
        header.Child = grid;

        var chevron = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16,
        };
        Grid.SetColumn(chevron, 0);
        grid.Children.Add(chevron);

        var expandedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = 11,
        };
        // Both icons share one Panel, and their opposite bindings on IsExpanded keep exactly one
        // of them visible at a time.
        expandedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        expandedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 11,
        };
        collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsExpanded"));
        collapsedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(collapsedIcon);

        var nameText = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(nameText);

        var amountText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(amountText, 2);
        // The "C" format renders the amount as currency in the current culture.
        amountText.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amountText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(amountText);

        var percentText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(percentText, 3);
        // The value is shown as given, with no scaling: 12.345 displays as "12.3%", so the view
        // model must supply a percentage, not a fraction.
        percentText.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        percentText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(percentText);

        var countText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(countText, 4);
        countText.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        countText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(countText);

        var transactions = new ItemsControl();
        transactions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Transactions"));
        transactions.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        // Stretching each item's ContentPresenter makes transaction rows span the full width
        // instead of shrinking to fit their content.
        transactions.ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            },
        };
        // The template ignores both of its arguments and builds a fresh row for each
        // TransactionRowViewModel. Each row gets its data through the inherited DataContext.
        transactions.ItemTemplate = new FuncDataTemplate<TransactionRowViewModel>((_, _) => BuildTransactionRow());
        panel.Children.Add(transactions);

        return panel;
    }
}
