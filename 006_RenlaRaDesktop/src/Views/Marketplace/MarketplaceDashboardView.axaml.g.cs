#pragma warning disable 1591

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Marketplace {
    
    
    /// <summary>
    /// MarketplaceDashboardView
    /// </summary>
    public partial class MarketplaceDashboardView : UserControl
    {
        private static partial class OfferRowTemplates
        {
            public static Control BuildOfferRow()
            {
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    MinHeight = 32D
                };

                var badge = new Border
                {
                    CornerRadius = new CornerRadius(4D, 4D, 4D, 4D),
                    Padding = new Thickness(6D, 2D, 6D, 2D),
                    Margin = new Thickness(0D, 0D, 8D, 0D),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(badge, 0);
                badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));

                var badgeText = new TextBlock
                {
                    FontSize = 10D,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFU)
                };
                badgeText.Bind(TextBlock.TextProperty, new Binding("Platform"));
                badge.Child = badgeText;
                row.Children.Add(badge);

                var details = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8D,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(details, 1);

                var nameText = new TextBlock
                {
                    FontWeight = FontWeight.Medium
                };
                nameText.Bind(TextBlock.TextProperty, new Binding("AccountName"));
                nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                details.Children.Add(nameText);

                var periodText = new TextBlock
                {
                    FontSize = 11D,
                    VerticalAlignment = VerticalAlignment.Center
                };
                periodText.Bind(TextBlock.TextProperty, new Binding("SettlementCount") { StringFormat = "{0} settlements" });
                periodText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                details.Children.Add(periodText);

                row.Children.Add(details);

                var netText = new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(16D, 0D, 0D, 0D)
                };
                Grid.SetColumn(netText, 2);
                netText.Bind(TextBlock.TextProperty, new Binding("TotalNetPayout") { StringFormat = "Net: {0:C}" });
                netText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                row.Children.Add(netText);

                return row;
            }

            public static Panel BuildItemsPanel()
            {
                var panel = new WrapPanel();
                panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Style);
                return panel;
            }
        }
    }
}

#pragma warning restore 1591
