/*
 * Builds the on-screen row for one order as a control tree in code, with no XAML. The row's own
 * DataContext is the order item, which supplies the text, the status and the match confidence.
 * ViewModelBinding instead reaches the enclosing UserControl's DataContext for the IsDetailedView
 * toggle and the edit and delete commands. Brushes come from theme resources through
 * GetResourceObservable, so they follow resource changes after the row is built. Turning
 * IsDetailedView on swaps the one-line description for an item count and shows the full
 * description wrapped in a second grid row.
 */
using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Amazon;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonSyncView : UserControl
{
    /// <summary>
    /// Binds from the nearest UserControl ancestor rather than from the row's own DataContext. The
    /// "DataContext." prefix is needed because the source is that control itself, not its view
    /// model. If the row sits inside another UserControl, that closer one is used.
    /// </summary>
    private static Binding ViewModelBinding(string path) =>
        new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };

    /// <summary>
    /// Each call returns a new, independent tree that holds no state of its own. Every order-level
    /// binding is relative, so the row shows whichever item its inherited DataContext holds.
    /// </summary>
    private Control BuildOrderRow()
    {
        var border = new Border
        {
            Padding = new Thickness(12, 8, 12, 8),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // Only the bottom edge is one pixel thick, which draws a separator line between stacked
        // rows.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderDefaultBrush"));

        // Column 2 is the only star column, so it takes whatever width is left after the seven
        // fixed ones (660 pixels in total). Row 0 is the main line, and row 1 holds the wrapped
        // detail text.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("180,110,*,50,100,100,50,70"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        border.Child = grid;

        var orderId = new TextBlock
        {
            FontFamily = new FontFamily("Consolas"),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        orderId.Bind(TextBlock.TextProperty, new Binding("OrderId"));
        orderId.Bind(TextBlock.ForegroundProperty, orderId.GetResourceObservable("AccentPrimaryBrush"));
        // The tooltip is set through a style setter holding a FuncTemplate, so BuildOrderIdToolTip
        // builds the tooltip content from the template rather than sharing one control instance.
        orderId.Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters = { new Setter(ToolTip.TipProperty, new FuncTemplate<Control>(BuildOrderIdToolTip)) }
        });
        grid.Children.Add(orderId);

        var orderDate = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(orderDate, 1);
        orderDate.Bind(TextBlock.TextProperty, new Binding("OrderDate") { StringFormat = "{0:MMM d, yyyy}" });
        grid.Children.Add(orderDate);

        var description = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(description, 2);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextPrimaryBrush"));
        // The description and the item summary both sit in column 2. The Not converter hides this
        // one exactly when the summary below becomes visible, so only one of them shows at a time.
        var hideDescription = ViewModelBinding("IsDetailedView");
        hideDescription.Converter = BoolConverters.Not;
        description.Bind(Visual.IsVisibleProperty, hideDescription);
        grid.Children.Add(description);

        var itemSummary = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(itemSummary, 2);
        itemSummary.Bind(TextBlock.TextProperty, new Binding("ItemCount") { StringFormat = "{0} item(s)" });
        itemSummary.Bind(TextBlock.ForegroundProperty, itemSummary.GetResourceObservable("TextSecondaryBrush"));
        itemSummary.Bind(Visual.IsVisibleProperty, ViewModelBinding("IsDetailedView"));
        grid.Children.Add(itemSummary);

        var itemCount = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(itemCount, 3);
        // Column 3 shows the bare count, even when column 2 already shows it as "N item(s)" in
        // detailed view.
        itemCount.Bind(TextBlock.TextProperty, new Binding("ItemCount"));
        grid.Children.Add(itemCount);

        var total = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(total, 4);
        // The dollar sign is literal text, while N2 gives two decimals and group separators, for
        // example 1234.5 becomes "$1,234.50" under a culture that groups with commas.
        total.Bind(TextBlock.TextProperty, new Binding("Total") { StringFormat = "${0:N2}" });
        grid.Children.Add(total);

        var statusBadge = new Border
        {
            Padding = new Thickness(8, 4, 8, 4),
            CornerRadius = new CornerRadius(4),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(statusBadge, 5);
        // The fill colour depends on Status through the converter. The text uses the inverse text
        // brush so it contrasts with that fill.
        statusBadge.Bind(Border.BackgroundProperty, new Binding("Status") { Converter = AmazonConverters.StatusToBrushConverter });
        var statusText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
        statusText.Bind(TextBlock.ForegroundProperty, statusText.GetResourceObservable("TextInverseBrush"));
        statusBadge.Child = statusText;
        grid.Children.Add(statusBadge);

        var matchBadge = new Border
        {
            Padding = new Thickness(6, 2, 6, 2),
            CornerRadius = new CornerRadius(8),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(matchBadge, 6);
        matchBadge.Bind(Border.BackgroundProperty, matchBadge.GetResourceObservable("SemanticSuccessMutedBrush"));
        // A null MatchConfidence hides the whole badge, and any other value shows it as a
        // percentage, for example 87 becomes "87%".
        matchBadge.Bind(Visual.IsVisibleProperty, new Binding("MatchConfidence") { Converter = ObjectConverters.IsNotNull });
        var matchText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        matchText.Bind(TextBlock.TextProperty, new Binding("MatchConfidence") { StringFormat = "{0}%" });
        matchText.Bind(TextBlock.ForegroundProperty, matchText.GetResourceObservable("SemanticSuccessBrush"));
        matchBadge.Child = matchText;
        grid.Children.Add(matchBadge);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 7);

        // The ARGB value has a zero alpha byte, so the button background is fully transparent and
        // only the icon shows.
        var editButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Padding = new Thickness(6)
        };
        ToolTip.SetTip(editButton, "Edit order");
        editButton.Bind(Button.CommandProperty, ViewModelBinding("EditOrderCommand"));
        // An empty Binding resolves to the DataContext itself, so the command receives the order
        // item for this row.
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        var editIcon = new SymbolIcon
        {
            Symbol = Symbol.Edit,
            FontSize = 14
        };
        editIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, editIcon.GetResourceObservable("TextSecondaryBrush"));
        editButton.Content = editIcon;
        actions.Children.Add(editButton);

        var deleteButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Padding = new Thickness(6)
        };
        ToolTip.SetTip(deleteButton, "Delete order");
        deleteButton.Bind(Button.CommandProperty, ViewModelBinding("DeleteOrderCommand"));
        // This passes the row's order item to the delete command, in the same way as the edit
        // button.
        deleteButton.Bind(Button.CommandParameterProperty, new Binding());
        var deleteIcon = new SymbolIcon
        {
            Symbol = Symbol.Delete,
            FontSize = 14
        };
        // Unlike the edit icon, this one uses the error brush so the destructive action stands
        // out.
        deleteIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, deleteIcon.GetResourceObservable("SemanticErrorBrush"));
        deleteButton.Content = deleteIcon;
        actions.Children.Add(deleteButton);

        grid.Children.Add(actions);

        var details = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 0)
        };
        // The detail text spans all eight columns of the Auto-sized second row. When
        // IsDetailedView is false the text is hidden and that row takes no height.
        Grid.SetRow(details, 1);
        Grid.SetColumnSpan(details, 8);
        details.Bind(TextBlock.TextProperty, new Binding("Description"));
        details.Bind(TextBlock.ForegroundProperty, details.GetResourceObservable("TextPrimaryBrush"));
        details.Bind(Visual.IsVisibleProperty, ViewModelBinding("IsDetailedView"));
        grid.Children.Add(details);

        // The outer border is the root, so callers get the separator line together with the grid.
        return border;
    }
}
