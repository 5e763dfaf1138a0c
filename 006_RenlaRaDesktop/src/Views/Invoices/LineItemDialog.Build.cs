/*
 * Builds the buttons that stand for one service each in the dialog's search results, full list and
 * recent list, plus the wrapping panel for the recent list. All three item builders share one
 * button factory, where two flags choose whether a rate column appears and whether the button is a
 * small left-aligned chip or a full-width row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Invoices;

/// <summary>
/// The service pickers' item templates and panel that InitializeComponent
/// (LineItemDialog.Layout.cs) uses. Each item is a ServiceLookupItem; pressing it runs the dialog
/// view model's SelectServiceCommand with that service.
/// </summary>
public partial class LineItemDialog
{
    private static Control BuildServiceSearchResultItem() => BuildServiceButton(showRate: true, compact: false);

    private static Control BuildServiceListItem() => BuildServiceButton(showRate: true, compact: false);

    /// <summary>
    /// Recent items drop the rate and become compact chips, which the horizontal WrapPanel flows
    /// onto new lines when the width runs out.
    /// </summary>
    private static Control BuildRecentServiceItem() => BuildServiceButton(showRate: false, compact: true);

    private static Panel? BuildRecentServicesPanel() => new WrapPanel { Orientation = Orientation.Horizontal };

    private static Control BuildServiceButton(bool showRate, bool compact)
    {
        var button = new Button
        {
            HorizontalAlignment = compact ? HorizontalAlignment.Left : HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Background = compact ? null : Brushes.Transparent,
            Padding = compact ? new Thickness(12, 6) : new Thickness(12, 8),
            Margin = compact ? new Thickness(0, 0, 8, 8) : new Thickness(0)
        };
        // Inside an item template the DataContext is the service itself, so the command is found
        // by walking up to the LineItemDialog and reading its DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectServiceCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(LineItemDialog) }
        });
        // An empty Binding passes the item's own DataContext, the service, as the parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        // The name takes the star column and trims with an ellipsis, so a long name cannot push
        // the Auto rate column out of view.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var name = new TextBlock { FontSize = compact ? 13 : 14, TextTrimming = TextTrimming.CharacterEllipsis };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        SetResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        grid.Children.Add(name);

        if (showRate)
        {
            var rate = new TextBlock { FontSize = 12, Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(rate, 1);
            rate.Bind(TextBlock.TextProperty, new Binding("FormattedRate"));
            SetResource(rate, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
            grid.Children.Add(rate);
        }

        button.Content = grid;
        return button;
    }
}
