/*
 * Builds, in code rather than XAML, the settlement summary cards for the marketplace dashboard and
 * a wrapping panel to lay them out. Each card's text is bound to its data context (Platform,
 * AccountName, SettlementCount, TotalNetPayout), so the card shows values only once its data
 * context supplies those properties. Colours come from dynamic resources so they follow theme
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceDashboardView : UserControl
{
    private static Control BuildSettlementCard()
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 8, 8),
            MinWidth = 220,
            MaxWidth = 300,
            BorderThickness = new Thickness(1)
        };
        // Dynamic resource bindings look the brush up again whenever the resource changes, such as
        // on a theme switch.
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));

        // The badge and amount take their natural width, and the middle column takes the rest.
        // With MaxWidth 300, a long account name is trimmed instead of pushing the amount off the
        // card.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        card.Child = grid;

        var badge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
        Grid.SetColumn(badge, 0);

        // White is set directly rather than from a resource, so the badge text stays white on the
        // accent background in any theme.
        var badgeText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold,
            Foreground = Brushes.White
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("Platform"));
        badge.Child = badgeText;
        grid.Children.Add(badge);

        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(details, 1);

        var nameText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        details.Children.Add(nameText);

        var countText = new TextBlock
        {
            FontSize = 10
        };
        // A count of 3 is shown as "3 settlements"; a count of 1 also reads "1 settlements".
        countText.Bind(TextBlock.TextProperty, new Binding("SettlementCount") { StringFormat = "{0} settlements" });
        countText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        details.Children.Add(countText);
        grid.Children.Add(details);

        var amountText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        Grid.SetColumn(amountText, 2);
        // "{0:C}" uses the current culture's currency format, so 1234.5 shows as "$1,234.50" under
        // en-US.
        amountText.Bind(TextBlock.TextProperty, new Binding("TotalNetPayout") { StringFormat = "{0:C}" });
        amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(amountText);

        return card;
    }

    private static Panel BuildCardsPanel()
    {
        var panel = new WrapPanel();
        // Template priority lets a style or local value override this horizontal orientation.
        panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return panel;
    }
}
