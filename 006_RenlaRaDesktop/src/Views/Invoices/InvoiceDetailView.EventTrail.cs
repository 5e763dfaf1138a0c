/*
 * Builds, in code, the visual for one invoice event-trail entry: a small accent-colored dot beside
 * a wrapped description and a smaller timestamp. One static template creates a fresh control tree
 * for each item, and its bindings read Description and OccurredAt from that item's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoiceDetailView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// Both lambda arguments are ignored, so item data reaches the controls only through their
    /// bindings.
    /// </summary>
    private static readonly FuncDataTemplate<object> EventTrailEntryTemplate =
        new((_, _) => BuildEventTrailEntry());

    private static Control BuildEventTrailEntry()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(0, 0, 0, 12),
        };

        var dot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 6, 12, 0),
        };
        Grid.SetColumn(dot, 0);
        // A dynamic resource lets the fill follow theme resource changes at runtime.
        dot.Bind(Shape.FillProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
        grid.Children.Add(dot);

        var content = new StackPanel();
        Grid.SetColumn(content, 1);
        grid.Children.Add(content);

        var description = new TextBlock
        {
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        content.Children.Add(description);

        var timestamp = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0, 2, 0, 0),
        };
        // The converter runs before StringFormat, so the UTC value is turned into local time, then
        // shown as abbreviated month, day, year and 12-hour time with AM/PM.
        timestamp.Bind(TextBlock.TextProperty, new Binding("OccurredAt")
        {
            Converter = UtcToLocalDateTimeConverter.Instance,
            StringFormat = "{0:MMM d, yyyy h:mm tt}",
        });
        timestamp.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        content.Children.Add(timestamp);

        return grid;
    }
}
