/*
 * Builds account cards in code: a horizontal wrap panel to hold them, and one button per account
 * whose content binds to the account item set as its DataContext. Each card reads IsSelected,
 * ToolTip, CurrencyCode, AccountNumber, HasCriticalExpiry and Balance from that item. Clicking a
 * card runs SelectItemCommand from the DataContext of the nearest ancestor UserControl, with the
 * item itself as the parameter. Brushes are dynamic resources, so they follow theme changes while
 * the card is shown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Banking
{
    public partial class BankingCenterView : UserControl
    {
        private static Panel BuildAccountsPanel()
        {
            var panel = new WrapPanel();
            // Orientation is set at Template priority rather than as a local value, so a local
            // value set on the panel later takes precedence over it.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }

        private Control BuildAccountCard()
        {
            var card = new Button();
            // The card's own DataContext is the account item, so the command is taken from the
            // nearest UserControl ancestor. The null fallback leaves the button without a command
            // until that ancestor resolves.
            card.Bind(Button.CommandProperty, new Binding("DataContext.SelectItemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                FallbackValue = null
            });
            // An empty binding passes the whole DataContext, the account item, as the command
            // parameter.
            card.Bind(Button.CommandParameterProperty, new Binding());
            card.Classes.Add("account-card");
            // The "selected" class is toggled on both the button and its inner border, so styles
            // can target either element.
            card.BindClass("selected", new Binding("IsSelected"), null);
            card.Padding = new Thickness(0, 0, 0, 0);
            card.Margin = new Thickness(0, 0, 8, 8);
            card.CornerRadius = new CornerRadius(8);
            card.Bind(ToolTip.TipProperty, new Binding("ToolTip"));

            var frame = new Border
            {
                MinWidth = 160,
                Height = 56
            };
            card.Content = frame;
            frame.Bind(Border.BackgroundProperty, new DynamicResourceExtension("CardBackgroundBrush"));
            frame.CornerRadius = new CornerRadius(8);
            frame.Padding = new Thickness(12, 8, 12, 8);
            frame.BorderThickness = new Thickness(2);
            // A zero-alpha brush with a thickness of 2 reserves the border space, so a visible
            // brush can be set later without changing the card's size.
            frame.BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);
            frame.BindClass("selected", new Binding("IsSelected"), null);

            var layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };
            frame.Child = layout;

            var currencyBadge = new Border();
            layout.Children.Add(currencyBadge);
            // The badge spans both rows of column 0, so it stays vertically centred beside the two
            // text lines.
            Grid.SetRowSpan(currencyBadge, 2);
            currencyBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryMutedBrush"));
            currencyBadge.CornerRadius = new CornerRadius(4);
            currencyBadge.Padding = new Thickness(4, 2, 4, 2);
            currencyBadge.VerticalAlignment = VerticalAlignment.Center;
            currencyBadge.Margin = new Thickness(0, 0, 8, 0);

            var currencyText = new TextBlock();
            currencyBadge.Child = currencyText;
            currencyText.Bind(TextBlock.TextProperty, new Binding("CurrencyCode"));
            currencyText.FontSize = 9;
            currencyText.FontWeight = FontWeight.Bold;
            currencyText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));

            var nameText = new TextBlock();
            layout.Children.Add(nameText);
            Grid.SetColumn(nameText, 1);
            Grid.SetRow(nameText, 0);
            // The first line shows the ToolTip text, trimmed with an ellipsis past 140 pixels.
            nameText.Bind(TextBlock.TextProperty, new Binding("ToolTip"));
            nameText.FontWeight = FontWeight.SemiBold;
            nameText.FontSize = 12;
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;
            nameText.MaxWidth = 140;
            nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

            var expiryText = new TextBlock();
            layout.Children.Add(expiryText);
            Grid.SetColumn(expiryText, 1);
            Grid.SetRow(expiryText, 1);
            expiryText.Bind(TextBlock.TextProperty, new Binding("AccountNumber"));
            expiryText.FontSize = 10;
            expiryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush"));
            // When HasCriticalExpiry is false, this line is hidden and its Auto row collapses to
            // zero height.
            expiryText.Bind(Visual.IsVisibleProperty, new Binding("HasCriticalExpiry"));

            var balanceText = new TextBlock();
            layout.Children.Add(balanceText);
            Grid.SetColumn(balanceText, 2);
            Grid.SetRowSpan(balanceText, 2);
            balanceText.Bind(TextBlock.TextProperty, new Binding("Balance"));
            balanceText.FontSize = 13;
            balanceText.FontWeight = FontWeight.SemiBold;
            // The font is looked up once, when the card is built. If the resource is missing or is
            // not a FontFamily, the inherited font is kept.
            if (this.TryFindResource("MonospaceFont", out var monospaceFont) && monospaceFont is FontFamily fontFamily)
            {
                balanceText.FontFamily = fontFamily;
            }
            balanceText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            balanceText.VerticalAlignment = VerticalAlignment.Center;
            balanceText.Margin = new Thickness(12, 0, 0, 0);

            return card;
        }
    }
}
