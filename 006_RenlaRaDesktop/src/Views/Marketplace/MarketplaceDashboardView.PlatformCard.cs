/*
 * Builds the visual tree for one marketplace account summary card in code, with no XAML template.
 * Every text and visibility binding has no explicit source, so it resolves against whatever
 * DataContext the card inherits from where it is placed. Colours come from theme resources looked
 * up by key, so they follow resource changes at runtime. The method is static and keeps no state,
 * so each call returns an independent tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Marketplace
{
    public partial class MarketplaceDashboardView : UserControl
    {
        /// <summary>
        /// Builds a fresh tree on every call because an Avalonia control can have only one parent,
        /// so a single card instance could not be shared between placements.
        /// </summary>
        private static Control BuildPlatformCard()
        {
            // The margin is only on the right and bottom, so cards placed next to or under one
            // another get a 12-unit gap. The width range of 280 to 340 keeps the three amount
            // columns readable without stretching them.
            var card = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 12, 12),
                MinWidth = 280,
                MaxWidth = 340,
                BorderThickness = new Thickness(1)
            };
            // Uses a dynamic resource rather than a fixed brush, so the background is looked up
            // again when the theme's resources change.
            card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
            card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));

            // A single vertical stack holds the header, the amounts grid and the footer, in that
            // order, with 10 units between them.
            var content = new StackPanel { Spacing = 10 };
            card.Child = content;

            // Header: platform, title and exception badge
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            content.Children.Add(header);

            // Placed in the star column, so the platform and account names take all the width the
            // badge leaves over.
            var titles = new StackPanel { Spacing = 2 };
            Grid.SetColumn(titles, 0);
            header.Children.Add(titles);

            var platformName = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 11 };
            platformName.Bind(TextBlock.TextProperty, new Binding("Platform"));
            platformName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
            titles.Children.Add(platformName);

            var title = new TextBlock { FontSize = 15, FontWeight = FontWeight.SemiBold };
            title.Bind(TextBlock.TextProperty, new Binding("AccountName"));
            title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            titles.Children.Add(title);

            // The badge sits in the Auto column and sizes to its text. MinWidth and Height of 22
            // keep a one-digit count a rounded square, while longer counts widen it through the
            // 6-unit side padding.
            var badge = new Border
            {
                CornerRadius = new CornerRadius(8),
                MinWidth = 22,
                Height = 22,
                Padding = new Thickness(6, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(badge, 1);
            // Visibility is driven by the same UnmappedFeeCount property that the badge text
            // shows.
            badge.Bind(Visual.IsVisibleProperty, new Binding("UnmappedFeeCount"));
            badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));
            header.Children.Add(badge);

            // The badge text uses a fixed white foreground instead of a theme key, so it contrasts
            // with the warning-brush background.
            var badgeText = new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            badgeText.Bind(TextBlock.TextProperty, new Binding("UnmappedFeeCount"));
            badge.Child = badgeText;

            // Amounts
            var amounts = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };
            content.Children.Add(amounts);

            var gross = new StackPanel { Spacing = 2 };
            Grid.SetColumn(gross, 0);
            Grid.SetRow(gross, 0);
            amounts.Children.Add(gross);

            var grossLabel = new TextBlock { Text = "Gross Sales", FontSize = 10 };
            grossLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            gross.Children.Add(grossLabel);

            var grossValue = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold };
            // The C format uses the binding culture's currency rules. For example, 1234.5 shows as
            // $1,234.50 under US English.
            grossValue.Bind(TextBlock.TextProperty, new Binding("TotalGrossSales") { StringFormat = "{0:C}" });
            grossValue.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            gross.Children.Add(grossValue);

            var fees = new StackPanel { Spacing = 2 };
            Grid.SetColumn(fees, 1);
            Grid.SetRow(fees, 0);
            amounts.Children.Add(fees);

            var feesLabel = new TextBlock { Text = "Fees", FontSize = 10 };
            feesLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            fees.Children.Add(feesLabel);

            var feesValue = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold };
            // Fees get the error brush and gross gets the success brush, so the two amounts differ
            // by colour as well as by position.
            feesValue.Bind(TextBlock.TextProperty, new Binding("TotalFees") { StringFormat = "{0:C}" });
            feesValue.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
            fees.Children.Add(feesValue);

            var net = new StackPanel { Spacing = 2 };
            Grid.SetColumn(net, 2);
            Grid.SetRow(net, 0);
            amounts.Children.Add(net);

            var netLabel = new TextBlock { Text = "Net", FontSize = 10 };
            netLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            net.Children.Add(netLabel);

            var netValue = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold };
            netValue.Bind(TextBlock.TextProperty, new Binding("TotalNetPayout") { StringFormat = "{0:C}" });
            netValue.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            net.Children.Add(netValue);

            // Clearing footer
            var footer = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 6)
            };
            footer.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
            content.Children.Add(footer);

            // The clearing text and its status mark take the star column. The settlement count is
            // pushed to the right edge in the Auto column.
            var footerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            footer.Child = footerGrid;

            var clearing = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            Grid.SetColumn(clearing, 0);
            footerGrid.Children.Add(clearing);

            var settled = new TextBlock { FontSize = 11 };
            // The format string puts the label and the currency value into one text. For example,
            // 0 shows as "Clearing: $0.00" under US English.
            settled.Bind(TextBlock.TextProperty, new Binding("ClearingBalance") { StringFormat = "Clearing: {0:C}" });
            settled.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            clearing.Children.Add(settled);

            var ok = new TextBlock { Text = "OK", FontSize = 10, FontWeight = FontWeight.Bold };
            ok.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            // Together with the warning mark below, this forms a pair. The leading ! in that
            // binding path negates IsClearingBalanced, so exactly one of "OK" and "!" is visible
            // for any boolean value.
            ok.Bind(Visual.IsVisibleProperty, new Binding("IsClearingBalanced"));
            clearing.Children.Add(ok);

            var warning = new TextBlock { Text = "!", FontSize = 10, FontWeight = FontWeight.Bold };
            warning.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));
            warning.Bind(Visual.IsVisibleProperty, new Binding("!IsClearingBalanced"));
            clearing.Children.Add(warning);

            var settlements = new TextBlock { FontSize = 11 };
            Grid.SetColumn(settlements, 1);
            // The count is inserted into the label text, so 3 shows as "3 settlements".
            settlements.Bind(TextBlock.TextProperty, new Binding("SettlementCount") { StringFormat = "{0} settlements" });
            settlements.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            footerGrid.Children.Add(settlements);

            // The outer border is returned, and the caller decides where the card goes and which
            // DataContext it gets.
            return card;
        }
    }
}
