/*
 * Static factories that build Avalonia text cells and a four-column row for marketplace figures,
 * each control binding by property name (Name, Revenue, Costs, MarginPercent, Value, Profit, Loss)
 * to whatever DataContext it inherits. Colours come from named resource brushes through
 * GetResourceObservable, so they follow resource or theme changes rather than being fixed at
 * creation. Each call returns a new control and no state is shared between calls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceProfitabilityView : UserControl
{
    // The constructor is in MarketplaceProfitabilityView.axaml.cs.

    private static Control CreateMarginPercentCell()
    {
        var textBlock = new TextBlock();
        // F1 prints the bound number as given, with one decimal and no scaling, so 12.345 shows as
        // "12.3%", unlike the P format, which would multiply by 100.
        textBlock.Bind(TextBlock.TextProperty, new Binding("MarginPercent") { StringFormat = "{0:F1}%" });
        // The brush is looked up by key through the control's resource scope once it is attached,
        // and the binding updates the foreground if that resource changes.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("AccentPrimaryBrush"));
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        // The 8-pixel right margin keeps right-aligned text off the cell's right edge.
        textBlock.Margin = new Thickness(0, 0, 8, 0);
        return textBlock;
    }

    private static Control CreateMarketplaceRow()
    {
        // Fixed pixel widths (140+110+110+80 = 440) give every row the same column positions,
        // since each row is a separate Grid with no shared sizing.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel))
            },
            Margin = new Thickness(0, 4, 0, 4)
        };

        var nameText = new TextBlock();
        Grid.SetColumn(nameText, 0);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.FontSize = 12;
        nameText.FontWeight = FontWeight.Medium;
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("TextPrimaryBrush"));
        nameText.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(nameText);

        var revenueText = new TextBlock();
        Grid.SetColumn(revenueText, 1);
        // C formats as currency in the current culture, e.g. 1234.5 becomes "$1,234.50" under
        // en-US.
        revenueText.Bind(TextBlock.TextProperty, new Binding("Revenue") { StringFormat = "{0:C}" });
        revenueText.FontSize = 12;
        revenueText.FontWeight = FontWeight.Medium;
        revenueText.Bind(TextBlock.ForegroundProperty, revenueText.GetResourceObservable("TextPrimaryBrush"));
        revenueText.HorizontalAlignment = HorizontalAlignment.Right;
        revenueText.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(revenueText);

        var costsText = new TextBlock();
        Grid.SetColumn(costsText, 2);
        costsText.Bind(TextBlock.TextProperty, new Binding("Costs") { StringFormat = "{0:C}" });
        costsText.FontSize = 12;
        // Costs use the secondary brush and normal weight, so they read as less prominent than
        // name and revenue.
        costsText.Bind(TextBlock.ForegroundProperty, costsText.GetResourceObservable("TextSecondaryBrush"));
        costsText.HorizontalAlignment = HorizontalAlignment.Right;
        costsText.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(costsText);

        var marginText = new TextBlock();
        Grid.SetColumn(marginText, 3);
        // Same format and brush as CreateMarginPercentCell, but SemiBold and without its right
        // margin.
        marginText.Bind(TextBlock.TextProperty, new Binding("MarginPercent") { StringFormat = "{0:F1}%" });
        marginText.FontSize = 12;
        marginText.FontWeight = FontWeight.SemiBold;
        marginText.Bind(TextBlock.ForegroundProperty, marginText.GetResourceObservable("AccentPrimaryBrush"));
        marginText.HorizontalAlignment = HorizontalAlignment.Right;
        marginText.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(marginText);

        return grid;
    }

    private static Control CreateValueCell()
    {
        var textBlock = new TextBlock();
        // Without a StringFormat the bound value's own text conversion is shown unchanged.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Value"));
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Margin = new Thickness(0, 0, 8, 0);
        return textBlock;
    }

    private static Control CreateProfitCell()
    {
        var textBlock = new TextBlock();
        textBlock.Bind(TextBlock.TextProperty, new Binding("Profit") { StringFormat = "{0:C}" });
        // The colour depends only on the cell kind, not on the bound value's sign, so a negative
        // Profit still shows in the success brush.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticSuccessBrush"));
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Margin = new Thickness(0, 0, 8, 0);
        return textBlock;
    }

    private static Control CreateLossCell()
    {
        var textBlock = new TextBlock();
        textBlock.Bind(TextBlock.TextProperty, new Binding("Loss") { StringFormat = "{0:C}" });
        // Likewise, Loss always uses the error brush whatever its value.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticErrorBrush"));
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Margin = new Thickness(0, 0, 8, 0);
        return textBlock;
    }
}
