/*
 * Builds, in code, the control tree for one row of the loan list and binds it to whatever item
 * becomes its data context. BuildLoanRow wraps a six-column Grid in a Border and places one
 * control per cell, each bound by property name to the row's item. UseBrush colors every text by a
 * named theme resource instead of a fixed color. Both methods are static and keep no shared state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Loans;

public partial class LoanCenterView : UserControl
{
    // Row of the loan list: selection, date, description with an optional detail line, amount, category and status.
    private static Control BuildLoanRow()
    {
        // Alpha is zero, so the fill is fully transparent. Because it is a non-null brush, the
        // whole row area still receives pointer input, not just the pixels under text.
        var row = new Border
        {
            Padding = new Thickness(12, 4, 12, 4),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        };

        // Only the description column is star-sized, so it takes the remaining width. For a 700 px
        // wide row, 24 px of padding and 446 px of fixed columns leave 230 px for it.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(36, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
            },
            Margin = new Thickness(0, 2, 0, 2),
        };
        row.Child = grid;

        var select = new CheckBox
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
        };
        Grid.SetColumn(select, 0);
        // Two-way mode writes each toggle back to the item's IsSelected, so selection lives on the
        // data rather than on the control.
        select.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        grid.Children.Add(select);

        var date = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(date, 1);
        date.Bind(TextBlock.TextProperty, new Binding("DateDisplay"));
        UseBrush(date, "TextPrimaryBrush");
        grid.Children.Add(date);

        var details = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(details, 2);
        grid.Children.Add(details);

        var description = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        UseBrush(description, "TextPrimaryBrush");
        details.Children.Add(description);

        var subtitle = new TextBlock
        {
            FontSize = 10,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        UseBrush(subtitle, "TextSecondaryBrush");
        // When the item has no subtitle, the line is hidden so the StackPanel holds only the
        // description.
        subtitle.Bind(Visual.IsVisibleProperty, new Binding("Subtitle") { Converter = StringConverters.IsNotNullOrEmpty });
        details.Children.Add(subtitle);

        var amount = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(amount, 3);
        // The amount is shown as preformatted text from AmountDisplay and is right-aligned within
        // its 140 px column.
        amount.Bind(TextBlock.TextProperty, new Binding("AmountDisplay"));
        UseBrush(amount, "TextPrimaryBrush");
        grid.Children.Add(amount);

        var category = new TextBlock
        {
            FontSize = 11,
            TextAlignment = TextAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(category, 4);
        category.Bind(TextBlock.TextProperty, new Binding("Category"));
        UseBrush(category, "TextSecondaryBrush");
        grid.Children.Add(category);

        var status = new TextBlock
        {
            FontSize = 11,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        };
        Grid.SetColumn(status, 5);
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        UseBrush(status, "TextSecondaryBrush");
        grid.Children.Add(status);

        // None of the bindings resolve until the returned Border gets a data context, normally
        // when the list assigns an item to it.
        return row;
    }

    private static void UseBrush(TextBlock text, string resourceKey)
    {
        // A dynamic resource is looked up by key through the element's resource scope and updates
        // if that resource changes later, such as on a theme switch.
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(resourceKey));
    }
}
